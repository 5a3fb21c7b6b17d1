/*
 * Reads the first gamepad for the entities that have an Input component and turns button presses
 * into actions on the active entity. Update must run each frame before entities are processed,
 * because it shifts the current pad state into the previous one and stores the frame time.
 * IsButtonPress compares those two states. Entities are held by live id, with -1 for none, and
 * their ids are cleared when they are removed.
 */
using System.Collections.Generic;
using Dalrolor.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace LudumDareTest2.Systems
{
	class InputSystem : EntitySystem
	{
		private static float WalkerSpeed = 600.0f;
		private static float PromptFOV = MathHelper.ToRadians( 90.0f );

		Game game;
		IComponentMapper<Dalrolor.Core.Components.Placement> placementComponents;
		IComponentMapper<Dalrolor.Core.Components.Aspect> aspectComponents;
		IComponentMapper<Dalrolor.Core.Components.Input> inputComponents;
		IComponentMapper<Dalrolor.Core.Components.ConversationSource> conversationSourceComponents;
		CollisionSystem collisionSystem;
		private Camera camera;
		GamePadState previousGamePadState;
		GamePadState currentGamePadState;
		float timeElapsed;
		List<int> potentialPromptEntityLiveIds = new List<int>();
		int promptLiveId = -1;
		/// <summary>
		/// While this is -1, OnProcessEntities skips every button check.
		/// </summary>
		int activeEntityLiveId = -1;

		public InputSystem( CollisionSystem collisionSystem, Camera camera, Game game ) :
			base( new [] { ( int )ComponentTypeId.Input } )
		{
			this.inputComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Input>( ( int )ComponentTypeId.Input );
			this.placementComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Placement>( ( int )ComponentTypeId.Placement );
			this.aspectComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Aspect>( ( int )ComponentTypeId.Aspect );
			this.conversationSourceComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.ConversationSource>( ( int )ComponentTypeId.ConversationSource );
			this.collisionSystem = collisionSystem;
			this.camera = camera;
			this.game = game;
		}


		public void Update( GameTime gameTime )
		{
			this.previousGamePadState = this.currentGamePadState;
			this.currentGamePadState = GamePad.GetState( PlayerIndex.One );
			// Frame length in seconds, for example about 0.0167 at 60 frames per second.
			this.timeElapsed = ( float )gameTime.ElapsedGameTime.TotalSeconds;
		}

		protected override void OnEntityRemoved( Entity entity, int liveId )
		{
			// Clearing the id here keeps later frames from looking up a live id that no longer
			// belongs to this entity.
			if ( liveId == this.activeEntityLiveId )
			{
				this.activeEntityLiveId = -1;
			}
			if ( liveId == this.promptLiveId )
			{
				this.promptLiveId= -1;
			}
		}


		private bool IsButtonPress( Buttons button )
		{
			// Returns true only on the frame the button goes from up to down; holding it down
			// returns false on later frames.
			bool press = ( !this.previousGamePadState.IsButtonDown( button ) && this.currentGamePadState.IsButtonDown( button ) );
			return press;
		}

		protected override void OnProcessEntities()
		{

			Vector2 movement = this.currentGamePadState.ThumbSticks.Left;

			Vector3 scale;
			Quaternion rotation;
			Vector3 translation;
			this.camera.View.Decompose( out scale, out rotation, out translation );


			Vector3 input = new Vector3( movement.X, 0.0f, movement.Y );
			// Stick X and Y become world X and Z, rotated by the inverse of the camera's view
			// rotation. With the identity View that Camera.Update sets, the vector comes out
			// unchanged.
			Vector3 moveVector = Vector3.Transform( input, Quaternion.Inverse( rotation ) );
			movement = new Vector2( moveVector.X, moveVector.Z );
			EntityManager entityManager = EntityManager.Main;

			if ( this.activeEntityLiveId != -1 )
			{
				if ( IsButtonPress( Buttons.A ) )
				{
					if ( this.promptLiveId != -1 )
					{
						Entity player = entityManager.GetEntityByLiveId( this.activeEntityLiveId );
						Entity target = entityManager.GetEntityByLiveId( this.promptLiveId );
					}
				}
				else if ( IsButtonPress( Buttons.B ) )
				{
					Entity entity = entityManager.GetEntityByLiveId( this.activeEntityLiveId );
					// B drops the first item id the inventory lists by sending DropItem to the
					// entity holding it. An empty inventory, or no inventory at all, does nothing.
					Dalrolor.Core.Components.Inventory entityAsContainer = ( Dalrolor.Core.Components.Inventory )entityManager.GetComponent( entity, ( int )ComponentTypeId.Inventory );
					if ( entityAsContainer != null )
					{
						if ( entityAsContainer.GetContainedItemUniqueIds().Count > 0 )
						{
							int uniqueObjectId = entityAsContainer.GetContainedItemUniqueIds()[0];
							entity.SendMessage( Message.DropItem, uniqueObjectId, null );
						}
					}
				}
			}
		}
	}


}
