/*
 * Declares the base for entity components and two concrete components. A component receives its
 * type id at construction, while its entity live id and lookup id are assigned afterwards through
 * setter methods. Each subclass supplies binary serialization, a comparison against a template
 * component, and copying of values from a template. ViewPoint writes a version byte and then its
 * single flag. Actor supports template comparison only; its serialization and template copy throw
 * NotSupportedException.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Dalrolor.Core.Components;




namespace Dalrolor
{
	namespace Core
	{
		public abstract class Component
		{
			public short EntityLiveId { get; private set; }
			public short ComponentLookupId { get; private set; }
			public byte ComponentTypeId { get; private set; }
			
			
			/// <summary>
			/// The type id is fixed here, and both ids stay 0 until the setters below are called.
			/// </summary>
			public Component (byte componentTypeId)
			{ 
				this.ComponentTypeId = componentTypeId;
			}
			
			public void SetComponentLookupId (short id)
			{
				this.ComponentLookupId = id;
			}
			
			public void SetEntityLiveId (short id)
			{
				this.EntityLiveId = id;
			}
			
			public abstract void Init ();

			public abstract void Reset ();
			
			public abstract void Deserialize (System.IO.BinaryReader reader);
			
			public abstract void Serialize (System.IO.BinaryWriter writer);
			
			/// <summary>
			/// The template is expected to be of the same concrete type as this component, because
			/// subclasses cast it with as and then read its members.
			/// </summary>
			public abstract bool IsDifferent (Entity entity, Component template);
			
			public abstract void ApplyFromTemplate (Component template);
			
		}
	}
	
	
	namespace Core.Components
	{
		public class ViewPoint : Component
		{
			/// <summary>
			/// Written as the first byte of every serialized ViewPoint.
			/// </summary>
			private const byte CurrentVersion = 1;

			public bool FollowEntity { get; set; }

			public ViewPoint () : base(ComponentTypeIds.ViewPoint) {}

			public override void Init ()
			{
			}

			public override void Reset ()
			{
			}

			/// <summary>
			/// Reads the version byte to move past it, then the flag, matching the order Serialize
			/// writes them in.
			/// </summary>
			public override void Deserialize (System.IO.BinaryReader reader)
			{
				byte version = reader.ReadByte ();
				
				this.FollowEntity = reader.ReadBoolean ();
			}

			/// <summary>
			/// Produces exactly two bytes, the version and then the FollowEntity boolean.
			/// </summary>
			public override void Serialize (System.IO.BinaryWriter writer)
			{
				writer.Write (CurrentVersion);
				
				writer.Write (FollowEntity);
			}

			public override bool IsDifferent (Entity entity, Component template)
			{
				// A template that is not a ViewPoint makes vp null, and the member access on the
				// next line then throws.
				var vp = template as ViewPoint;
				return (FollowEntity != vp.FollowEntity);
			}

			public override void ApplyFromTemplate (Component template)
			{
				var vp = template as ViewPoint;
				FollowEntity = vp.FollowEntity;
			}


		}

		public class Actor : Component
		{
			public Condition Condition { get; set; }
			public float SecondsRemaining { get; set; }
			public int Health { get; set; }
			
			public Actor () : base(ComponentTypeIds.Actor)
			{
			}

			public override void Init ()
			{
			}

			public override void Reset ()
			{
			}

			/// <summary>
			/// Actor has no binary form, so Serialize throws as well, and Deserialize must never be
			/// reached through a component-list load.
			/// </summary>
			public override void Deserialize (System.IO.BinaryReader reader)
			{
				throw new NotSupportedException ();
			}

			public override void Serialize (System.IO.BinaryWriter writer)
			{
				throw new NotSupportedException ();
			}

			public override bool IsDifferent (Entity entity, Component template)
			{
				var a = template as Actor;
				// Reports a difference as soon as any one of the three fields differs from the
				// template.
				return (this.Condition != a.Condition
                || SecondsRemaining != a.SecondsRemaining
                || Health != a.Health);
			}

			public override void ApplyFromTemplate (Component template)
			{
				throw new NotSupportedException ();
			}
		}
		
	}
}
