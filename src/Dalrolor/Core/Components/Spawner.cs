/*
 * Records which template an entity spawns, along with the rules and state around respawning, and
 * writes them to a binary form where two fields appear only when needed. Init and Reset put the
 * same defaults in place, with HourSpanRestriction at 24. Deserialize must read fields in exactly
 * the order Serialize writes them, including the two conditional ones, or every later field is
 * misread.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Dalrolor.Core.Components
{
    public class Spawner : Component
    {
        public Spawner() : base(ComponentTypeIds.Spawner) { }

        private const byte CurrentVersion = 1;

        [CanonicalString("TemplateToSpawn", CanonicalStringType.Hash)]
        public int TemplateIdToSpawn { get; set; }
        public bool SpawnedEntityStillAlive { get; set; }
        public int AbsoluteTimeWhenEntityDied { get; set; }
        public int HourOfDayRestriction { get; set; }
        public int HourSpanRestriction { get; set; }
        public bool OnlySpawnWhenNotInSight { get; set; }
        public int MinimumHoursBeforeRespawn { get; set; }


        public override void Init()
        {
            SpawnedEntityStillAlive = false;
            HourSpanRestriction = 24;
        }

        public override void Reset()
        {
            SpawnedEntityStillAlive = false;
            HourSpanRestriction = 24;
        }

        public override void Deserialize(BinaryReader reader)
        {
            var version = reader.ReadByte();
            // Any version byte other than 1 throws InvalidOperationException before a field is
            // read.
            if (version != CurrentVersion)
            {
                throw new InvalidOperationException();
            }

            TemplateIdToSpawn = reader.ReadInt32();
            OnlySpawnWhenNotInSight = reader.ReadBoolean();
            MinimumHoursBeforeRespawn = reader.ReadInt32();
            HourSpanRestriction = reader.ReadInt32();
            // HourOfDayRestriction is present only when the span is not 24. With a span of 24 it
            // is not read and keeps its earlier value.
            if (HourSpanRestriction != 24)
            {
                HourOfDayRestriction = reader.ReadInt32();
            }
            SpawnedEntityStillAlive = reader.ReadBoolean();
            // The death time is present only while SpawnedEntityStillAlive is false.
            if (!SpawnedEntityStillAlive)
            {
                AbsoluteTimeWhenEntityDied = reader.ReadInt32();
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            // Example sizes: span 24 with the spawned entity alive gives 1+4+1+4+4+1 = 15 bytes.
            // Span 6 with no entity alive adds two ints, giving 23 bytes.
            writer.Write(CurrentVersion);
            writer.Write(TemplateIdToSpawn);
            writer.Write(OnlySpawnWhenNotInSight);
            writer.Write(MinimumHoursBeforeRespawn);
            writer.Write(HourSpanRestriction);
            if (HourSpanRestriction != 24)
            {
                writer.Write(HourOfDayRestriction);
            }
            writer.Write(SpawnedEntityStillAlive);
            if (!SpawnedEntityStillAlive)
            {
                writer.Write(AbsoluteTimeWhenEntityDied);
            }
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // No field is compared, so the result is true for every template, including one with
            // identical values.
            return true; 
        }

        public override void ApplyFromTemplate(Component template)
        {
            var templateComponent = template as Spawner;
            TemplateIdToSpawn = templateComponent.TemplateIdToSpawn;
            OnlySpawnWhenNotInSight = templateComponent.OnlySpawnWhenNotInSight;
            MinimumHoursBeforeRespawn = templateComponent.MinimumHoursBeforeRespawn;
            HourSpanRestriction = templateComponent.HourSpanRestriction;
            HourOfDayRestriction = templateComponent.HourOfDayRestriction;
            SpawnedEntityStillAlive = templateComponent.SpawnedEntityStillAlive;
            AbsoluteTimeWhenEntityDied = templateComponent.AbsoluteTimeWhenEntityDied;
        }
    }
}
