/*
 * Reads the first game pad each frame and turns button presses into actions for the entity the
 * player controls. Update must run before OnProcessEntities each frame, because it shifts the
 * current pad state into the previous one so IsButtonPress can see a button going down. The active
 * and prompt entities are held as live ids, with -1 meaning none, and OnEntityRemoved resets
 * either one to -1 when its entity is removed. Pressing B makes the active entity drop the first
 * item in its inventory.
 */
using System.Collections.Generic;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace LudumDareTest2.Systems
{
    class InputSystem : EntitySystem
    {
        private static float WalkerSpeed = 600;
        private static float PromptFOV = MathHelper.ToRadians(90);

        private Game game;
        private IComponentMapper<Dalrolor.Core.Components.Placement> placementComponents;
        private IComponentMapper<Dalrolor.Core.Components.Aspect> aspectComponents;
        private IComponentMapper<Dalrolor.Core.Components.Input> inputComponents;
        private IComponentMapper<Dalrolor.Core.Components.ConversationSource> conversationSourceComponents;

        private CollisionSystem collisionSystem;
        private Camera camera;
        private GamePadState previousGamePadState;
        private GamePadState currentGamePadState;

        private List<int> potentialPromptEntityLiveIds = new List<int>();
        private int promptLiveId = -1;
        private int activeEntityLiveId = -1;
        /// <summary>
        /// Length of the last frame in seconds, set by Update.
        /// </summary>
        private float timeElapsed;

        public InputSystem(CollisionSystem collisionSystem, Camera camera, Game game)
            : base(new int[] { ComponentTypeIds.Input },
            null)
        {
            inputComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Input>(ComponentTypeIds.Input);
            placementComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Placement>(ComponentTypeIds.Placement);
            aspectComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Aspect>(ComponentTypeIds.Aspect);
            conversationSourceComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.ConversationSource>(ComponentTypeIds.ConversationSource);

            this.collisionSystem = collisionSystem;
            this.camera = camera;
            this.game = game;
        }

        public void Update(GameTime gameTime)
        {
            previousGamePadState = currentGamePadState;
            currentGamePadState = GamePad.GetState(PlayerIndex.One);
            timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            if (liveId == activeEntityLiveId)
            {
                activeEntityLiveId = -1;
            }
            if (liveId == promptLiveId)
            {
                promptLiveId = -1;
            }
        }

        private bool IsButtonPress(Buttons button)
        {
            // True only on the frame the button goes from up to down. Down now and up last frame
            // gives true, while holding it into the next frame gives false, so a held button acts
            // once.
            return !previousGamePadState.IsButtonDown(button) && currentGamePadState.IsButtonDown(button);
        }

        protected override void OnProcessEntities()
        {
            var leftStick = currentGamePadState.ThumbSticks.Left;
            Quaternion cameraOrientation;
            Vector3 cameraTrans, cameraScale;
            // Only the rotation is used, so stick input follows the way the view faces. View turns
            // world into view space, so its inverse turns the stick into the world.
            camera.View.Decompose(out cameraScale, out cameraOrientation, out cameraTrans);
            // The stick's Y becomes world Z so the rotation works in the ground plane, and the X
            // and Z of the result go back into the 2D stick.
            var left3 = new Vector3(leftStick.X, 0, leftStick.Y);
            var transformed = Vector3.Transform(left3, Quaternion.Inverse(cameraOrientation));
            leftStick = new Vector2(transformed.X, transformed.Z);
            var manager = EntityManager.Main;

            // Button actions apply only while a controlled entity is set.
            if(activeEntityLiveId != -1)
            {
                // A is checked before B, so if both go down on the same frame, the A branch is
                // taken and B is ignored.
                if(IsButtonPress(Buttons.A))
                {
                    if(promptLiveId != -1)
                    {
                        var activeEntity = manager.GetEntityByLiveId(activeEntityLiveId);
                        var promptEntity = manager.GetEntityByLiveId(promptLiveId);
                        return;
                    }
                }
                else if(IsButtonPress(Buttons.B))
                {
                    var activeEntity = manager.GetEntityByLiveId(activeEntityLiveId);
                    var inventory = manager.GetComponent(activeEntity, Dalrolor.Core.Components.ComponentTypeIds.Inventory) as Dalrolor.Core.Components.Inventory;
                    // The null and count checks guard the index below. An entity with no
                    // inventory, or an empty one, drops nothing.
                    if(inventory != null && inventory.GetContainedItemUniqueIds().Count > 0)
                    {
                        var itemUniqueId = inventory.GetContainedItemUniqueIds()[0];
                        // The drop is sent as a message carrying the item's unique id, so the work
                        // is done by whichever system handles DropItem.
                        activeEntity.SendMessage(Message.DropItem, itemUniqueId, null);
                    }
                }
            }
            
           

        }


    }
}
