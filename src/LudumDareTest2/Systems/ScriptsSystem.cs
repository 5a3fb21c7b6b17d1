/*
 * Runs per-entity scripts. An AddScript message attaches a script id to an entity, creating its
 * Scripts component when needed, and each processing pass calls every attached script whose flags
 * match the mask. Update must be called first each frame, because it stores the GameTime and mask
 * that OnProcessEntities passes on.
 */
using System;
using System.Diagnostics;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Systems
{
	class ScriptsSystem : EntitySystem
	{
		IComponentMapper<Dalrolor.Core.Components.Scripts> scriptsComponents;
		ScriptFlags flagsMask;
		GameTime gameTime;

		public ScriptsSystem()
			: base( new int[] { ComponentTypeIds.Scripts }, new Message[] { Message.AddScript } )
		{
			this.scriptsComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Scripts>( ComponentTypeIds.Scripts );
		}

		public void Update( GameTime gameTime, ScriptFlags flagsMask )
		{
			this.flagsMask = flagsMask;
			this.gameTime = gameTime;
		}

		protected override int OnHandleMessage( Entity target, Message message, ref MessageData data, object sender )
		{
			int returnValue = 0;
			if ( message == Message.AddScript )
			{
				int scriptId = data.Int32;

				Dalrolor.Core.Components.Scripts scriptsComponent = this.scriptsComponents.GetComponentFor( target );
				if ( scriptsComponent == null)
				{
					bool createdNew;
					// The mapper found no component, so a fresh one must be created; the assert
					// checks that the entity manager did not return an existing one.
					scriptsComponent = ( Dalrolor.Core.Components.Scripts )EntityManager.Main.AddComponentToEntity( target, ComponentTypeIds.Scripts, out createdNew );
					Debug.Assert( createdNew );
				}

				scriptsComponent.AddScriptId( scriptId );
				data.Handled = true;
			}
			return returnValue;
		}

		protected override void OnProcessEntities()
		{
			EntityManager entityManager = Dalrolor.Core.EntityManager.Main;
			ScriptIdManager scripts = entityManager.Scripts;
			for ( int i = 0; i < this.partitionIndex; i++ )
			{
				int liveId = this.slotToLiveId[i];
				Entity entity = entityManager.GetEntityByLiveId( liveId );

				Dalrolor.Core.Components.Scripts scriptsComponent = this.scriptsComponents.GetComponentFor( entity );
				foreach ( int scriptId in scriptsComponent.GetScriptIds() )
				{
					IEntityScript script = scripts.GetScriptById( scriptId );
					// One shared bit is enough: mask 0b0101 runs a script flagged 0b0100 but skips
					// one flagged 0b0010.
					if ( ( script.ScriptFlags & this.flagsMask ) != 0 )
					{
						script.Update( entity, this.gameTime );
					}

				}
			}
		}

	}
}
