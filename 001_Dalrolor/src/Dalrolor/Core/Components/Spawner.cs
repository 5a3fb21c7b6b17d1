using System;
using System.IO;

namespace Dalrolor.Core.Components
{
	// The Spawner component is meant to be used as a way to drip-create entities at set time intervals.This is a perfect way to add an agent / bot / npc into a region that will only respawn after a certain time has elapsed.
	public class Spawner : Component
	{
		/// <summary>
		/// Deserialize throws on any other version byte.
		/// </summary>
		const byte CurrentVersion = 0x01;

		int templateIdToSpawn;
		bool spawnedEntityStillAlive;
		int absoluteTimeWhenEntityDied;
		int hourOfDayRestriction;
		int hourSpanRestriction;
		bool onlySpawnWhenNotInSight;
		int minimumHoursBeforeRespawn;

		public Spawner()
			: base( ( int )ComponentTypeId.Spawner )
		{
		}

		public override void Init()
		{
			this.SpawnedEntityStillAlive = false;
			// 24 is the value for which HourOfDayRestriction is left out of the stream.
			this.HourSpanRestriction = 24;
		}

		public override void Reset()
		{
			this.SpawnedEntityStillAlive = false;
			this.HourSpanRestriction = 24;
		}


		// TemplateId for template to be spanp
		[CanonicalString( "TemplateToSpawn", CanonicalStringType.Hash )]
		public int TemplateIdToSpawn { get { return this.templateIdToSpawn; } set { this.templateIdToSpawn = value; } }

		// True if spwan entity is still active in the world ( i.e not a chicken that died )
		public bool SpawnedEntityStillAlive { get { return this.spawnedEntityStillAlive; } set { this.spawnedEntityStillAlive = value; } }

		// Absolte time in seconds when entity spawned died (i.e smashed chikken) 
		public int AbsoluteTimeWhenEntityDied { get { return this.absoluteTimeWhenEntityDied; } set { this.absoluteTimeWhenEntityDied = value; } }

		// Hour of day restrictions (excpressed as time when respawn is allowed
		public int HourOfDayRestriction { get { return this.hourOfDayRestriction; } set { this.hourOfDayRestriction = value; } }
		/// <summary>
		/// When this is 24, HourOfDayRestriction is neither written nor read.
		/// </summary>
		public int HourSpanRestriction { get { return this.hourSpanRestriction; } set { this.hourSpanRestriction = value; } }

		// True if only spawn when spawned entity is not in sight 
		public bool OnlySpawnWhenNotInSight { get { return this.onlySpawnWhenNotInSight; } set { this.onlySpawnWhenNotInSight = value; } }

		// Wait time since last spawn before respawn
		public int MinimumHoursBeforeRespawn { get { return this.minimumHoursBeforeRespawn; } set { this.minimumHoursBeforeRespawn = value; } }

		/// <summary>
		/// Must read the same order Serialize writes. With span 24 and alive, the record is 15
		/// bytes (1+4+1+4+4+1). With both optional ints it is 23.
		/// </summary>
		public override void Deserialize( BinaryReader reader )
		{
			byte version = reader.ReadByte();
			if ( version != CurrentVersion )
			{
				throw new InvalidOperationException();
			}

			this.TemplateIdToSpawn = reader.ReadInt32();
			this.OnlySpawnWhenNotInSight = reader.ReadBoolean();
			this.MinimumHoursBeforeRespawn = reader.ReadInt32();
			this.HourSpanRestriction = reader.ReadInt32();
			// When skipped, HourOfDayRestriction keeps whatever it held before. Reset does not
			// clear it.
			if ( this.HourSpanRestriction != 24 )
			{
				this.HourOfDayRestriction = reader.ReadInt32();
			}
			this.SpawnedEntityStillAlive = reader.ReadBoolean();
			// Likewise, AbsoluteTimeWhenEntityDied keeps its old value when the entity is alive.
			if ( !this.SpawnedEntityStillAlive )
			{
				this.AbsoluteTimeWhenEntityDied = reader.ReadInt32();
			}
		}

		public override void Serialize( BinaryWriter writer )
		{
			writer.Write( Spawner.CurrentVersion );
			writer.Write( this.TemplateIdToSpawn );
			writer.Write( this.OnlySpawnWhenNotInSight );
			writer.Write( this.MinimumHoursBeforeRespawn );
			writer.Write( this.HourSpanRestriction );
			if ( this.HourSpanRestriction != 24 )
			{
				writer.Write( this.HourOfDayRestriction );
			}
			writer.Write( this.SpawnedEntityStillAlive );
			if ( SpawnedEntityStillAlive != true )
			{
				writer.Write( this.AbsoluteTimeWhenEntityDied );
			}
		}

		public override bool IsDifferent( Entity entity, Component template )
		{
			// Always true, so every Spawner is treated as differing from its template.
			return true;
		}

		public override void ApplyFromTemplate( Component template )
		{
			// Copies runtime state too: alive flag and death time.
			Spawner typedTemplate = template as Spawner;
			this.TemplateIdToSpawn = typedTemplate.TemplateIdToSpawn;
			this.OnlySpawnWhenNotInSight = typedTemplate.OnlySpawnWhenNotInSight;
			this.MinimumHoursBeforeRespawn = typedTemplate.MinimumHoursBeforeRespawn;
			this.HourSpanRestriction = typedTemplate.HourSpanRestriction;
			this.HourOfDayRestriction = typedTemplate.HourOfDayRestriction;
			this.SpawnedEntityStillAlive = typedTemplate.SpawnedEntityStillAlive;
			this.AbsoluteTimeWhenEntityDied = typedTemplate.AbsoluteTimeWhenEntityDied;
		}
	}
}
