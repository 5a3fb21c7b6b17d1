/*
 * Lets the player drag entities with the left mouse button and click to turn them a quarter, with
 * sound as feedback. Update must run before OnProcessEntities each frame: it rolls the mouse state
 * and eases a looping vibration sound toward a target volume. Holding the button over an entity
 * with an active MouseInput starts a possible drag, tracked through draggingLiveId and two start
 * points. Moving more than three pixels makes it a real drag that moves the entity, while
 * releasing before that turns a rotatable entity instead.
 */
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace LudumDareTest2.Systems
{
    class MouseInputSystem : EntitySystem
    {
        /// <summary>
        /// Measured in screen pixels from the point where the drag began.
        /// </summary>
        private const int minimumDragDelta = 3;
        private const float RotationAnimationSeconds = 0.25f;

        private float currentVibrateVolume;
        private float vibrateVolumeTarget;
        private SoundEffect swoosh;
        private SoundEffectInstance vibrate;
        private Game game;
        private IComponentMapper<Dalrolor.Core.Components.Placement> placementComponents;
        private IComponentMapper<Dalrolor.Core.Components.Aspect> aspectComponents;
        private IComponentMapper<Dalrolor.Core.Components.MouseInput> inputComponents;
        private CollisionSystem collisionSystem;
        private Camera camera;
        private MouseState previousMouseState;
        private MouseState currentMouseState;
        private float timeElapsed;

        private int draggingLiveId = -1;

        private Vector3 mouseDragStart = Vector3.Zero;
        private Vector3 objectDragStart = Vector3.Zero;
        /// <summary>
        /// Once set, it stays set until release, so moving back within three pixels keeps dragging.
        /// </summary>
        private bool reachedDragThreshold;
        
        public MouseInputSystem(CollisionSystem collisionSystem, Camera camera, Game game)
            : base(new int[] { ComponentTypeIds.MouseInput, ComponentTypeIds.Placement, ComponentTypeIds.Aspect },
            null)
        {
            swoosh = game.Content.Load<SoundEffect>("Audio\\Swoosh");
            vibrate = game.Content.Load<SoundEffect>("Audio\\Vibrate").CreateInstance();
            vibrate.Volume = 0;
            vibrate.IsLooped = true;
            // The loop starts at zero volume, and after this only its volume is changed.
            vibrate.Play();
            inputComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.MouseInput>(ComponentTypeIds.MouseInput);
            placementComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Placement>(ComponentTypeIds.Placement);
            aspectComponents = EntityManager.Main.GetComponentManager<Dalrolor.Core.Components.Aspect>(ComponentTypeIds.Aspect);
            this.collisionSystem = collisionSystem;
            this.camera = camera;
            this.game = game;
        }

        public void Update(GameTime gameTime)
        {
            previousMouseState = currentMouseState;
            currentMouseState = Mouse.GetState();
            timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;


            // SmoothStep with amount 0.2 closes about 10.4% of the gap each frame. Going from 0
            // toward 0.6, the first step gives about 0.062.
            currentVibrateVolume = MathHelper.SmoothStep(currentVibrateVolume, vibrateVolumeTarget, .2f);
            vibrate.Volume = currentVibrateVolume;
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            if (liveId == draggingLiveId)
            {
                draggingLiveId = -1;
            }
        }

        /// <summary>
        /// Returns the first tracked entity, in slot order, whose circle of diameter Aspect.Size
        /// contains the mouse in the XY plane. For example, with Scale 32, mouse (80, 48) becomes
        /// (2, 1), and an entity at (2, 1.3) with Size 1 is hit because 0.3 &lt; 0.5. Unless
        /// mouseInputNotReq is true, only entities with an active MouseInput count.
        /// </summary>
        private bool OnSomething(Vector3 mousePos, out int liveIdOut, out Dalrolor.Core.Components.Placement placementOut, bool mouseInputNotReq = false)
        {
            placementOut = null;
            liveIdOut = -1;
            for (int i = 0; i < partitionIndex; i++)
            {
                var liveId = slotToLiveId[i];
                var entity = EntityManager.Main.GetEntityByLiveId(liveId);
                var inputComponent = inputComponents.GetComponentFor(entity);
                if (mouseInputNotReq || (inputComponent != null && inputComponent.Active))
                {
                    // stick with circle collisions for now
                    var aspect = aspectComponents.GetComponentFor(entity);
                    var placement = placementComponents.GetComponentFor(entity);
                    var mouseWorldPos = mousePos / camera.Scale;
                    mouseWorldPos -= new Vector3(0.5f, 0.5f, 0f); // because of half pixel issues
                    var distance = Vector2.Distance(mouseWorldPos.XY(), placement.Position.XY());
                    if (distance < aspect.Size * 0.5f)
                    {
                        liveIdOut = liveId;
                        placementOut = placement;
                        return true;
                    }
                }
            }
                

            return false;
        }

        protected override void OnProcessEntities()
        {
            var manager = EntityManager.Main;
            var currentMousePosition = new Vector3(currentMouseState.X, currentMouseState.Y, 0f);
            // With nothing held, the button only needs to be down, not newly pressed, so holding
            // it and sliding onto an entity also picks that entity up.
            if (draggingLiveId == -1)
            {

                int onLiveId;
                Placement placement;
                // entity is unreved, see if we can mouse on it
                if (currentMouseState.LeftButton == ButtonState.Pressed &&
                    OnSomething(currentMousePosition, out onLiveId, out placement))
                {
                    reachedDragThreshold = false;
                    draggingLiveId = onLiveId;
                    mouseDragStart = currentMousePosition;
                    // Both start points are kept so later frames move the entity by the total
                    // mouse offset rather than adding per-frame steps.
                    objectDragStart = placement.Position;
                }
            }
            else
            {

                var entity = manager.GetEntityByLiveId(draggingLiveId);
                var inputComponent = inputComponents.GetComponentFor(entity);
                var placementComponent = placementComponents.GetComponentFor(entity);
                if (currentMouseState.LeftButton == ButtonState.Released)
                {
                    draggingLiveId = -1;
                    vibrateVolumeTarget = 0;
                    // A release that never passed the threshold counts as a click.
                    if (!reachedDragThreshold)
                    {
                        if (inputComponent.Rotatable)
                        {
                            // we actually wanted to rotate it
                            // potentially tell the entity you were rotated
                            entity.SendMessage(Message.EntanglementOriginator, (int)EntangledProperties.Orientation, this);
                            // handled specially for this rotate animation
                            var newIntegerOrientation = placementComponent.IntegerOrientation;
                            newIntegerOrientation++;
                            bool created;
                            // The returned component is set up whether or not it was newly
                            // created.
                            var animation = (Animation)manager.AddComponentToEntity(entity, ComponentTypeIds.Animation, out created);

                            // The target is the next quarter turn in degrees. IntegerOrientation 3
                            // becomes 4, so the animation runs from the current OrientationAngle
                            // to 360 over 0.25 seconds.
                            var newOrientationAngle = newIntegerOrientation * 90;
                            swoosh.Play();
                            animation.Setup(placementComponent.OrientationAngle, newOrientationAngle, RotationAnimationSeconds);

                        }
                    }
                }
                else
                {
                    // see if we are still in range
                    var mouseDelta = currentMousePosition - mouseDragStart;
                    if (mouseDelta.Length() > minimumDragDelta || reachedDragThreshold)
                    {
                        reachedDragThreshold = true;
                        // The position message is sent on every frame of the drag, before the
                        // placement changes.
                        entity.SendMessage(Message.EntanglementOriginator, (int)EntangledProperties.Position, this);
                        // start moving to it
                        mouseDelta /= camera.Scale;
                        // The offset is measured from the press point and scaled to world units,
                        // so a 64-pixel drag to the right at Scale 32 moves the entity 2 units in
                        // X from where it started.
                        var objectPosition = objectDragStart + mouseDelta;
                        placementComponent.Position = objectPosition;
                    }

                    if (reachedDragThreshold)
                    {
                        var distanceToMouse = Vector2.Distance(new Vector2(currentMouseState.X, currentMouseState.Y), new Vector2(previousMouseState.X, previousMouseState.Y));
                        // Volume follows mouse speed: pixels moved since the last frame divided by
                        // 5, capped at 0.6. So 1.5 pixels gives 0.3, and 10 pixels gives 0.6.
                        vibrateVolumeTarget = MathHelper.Clamp(distanceToMouse / 5, 0, .6f);
                    }
                }
            }

            // Any release sets the vibration target to zero, even when no drag was in progress.
            if (currentMouseState.LeftButton == ButtonState.Released)
            {
                vibrateVolumeTarget = 0f;
            }
            
        }
    }
}
