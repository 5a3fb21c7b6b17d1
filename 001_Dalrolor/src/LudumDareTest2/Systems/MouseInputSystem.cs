/*
 * Lets the player drag and click-rotate entities that have MouseInput, Placement and Aspect, and
 * plays drag audio. Update takes a snapshot of the mouse and eases the volume of the looping
 * vibration sound. OnProcessEntities reads that snapshot, so Update has to run each frame for
 * input to be seen. A drag is a small state machine keyed by draggingLiveId: a held left button
 * over an active entity starts it, and movement past a pixel threshold moves the entity. On
 * release, the entity turns a quarter if the threshold was never reached and it is Rotatable. The
 * drag speed sets the target vibration volume.
 */
using Dalrolor;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Dalrolor.Core.Debug;
using Microsoft.Xna.Framework.Audio;

namespace LudumDareTest2.Systems
{
    class MouseInputSystem : EntitySystem
    {
        /// <summary>
        /// This is the screen-pixel distance from the press point that turns a press into a drag. A
        /// move of (2,2), about 2.83 long, is still a click, while (3,1), about 3.16 long, starts
        /// dragging.
        /// </summary>
        const int minimumDragDelta = 3;
        const float RotationAnimationSeconds = 0.25f;
        private SoundEffect swoosh;
        private SoundEffectInstance vibrate;
        private float currentVibrateVolume = 0;
        private float vibrateVolumeTarget = 0;
        public MouseInputSystem(CollisionSystem collisionSystem, Camera camera, Game game)
            : base(new ComponentReference[] { ComponentReference.MouseInput, ComponentReference.Placement, ComponentReference.Aspect }, null)
        {
            // The vibration sound is started once here, looped and silent, so later code only
            // changes its volume.
            swoosh = game.Content.Load<SoundEffect>("Audio\\Swoosh");
            vibrate = game.Content.Load<SoundEffect>("Audio\\Vibrate").CreateInstance();
            vibrate.Volume = 0;
            vibrate.IsLooped = true;
            vibrate.Play();

            inputComponents = EntityManager.Main.GetComponentManager<MouseInput>(ComponentReference.MouseInput);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentReference.Placement);
            aspectComponents = EntityManager.Main.GetComponentManager<Aspect>(ComponentReference.Aspect);
            this.collisionSystem = collisionSystem;
            this.camera = camera;
            this.game = game;
        }

        private Game game;
        private IComponentMapper<Placement> placementComponents;
        private IComponentMapper<Aspect> aspectComponents;
        private IComponentMapper<MouseInput> inputComponents;
        private CollisionSystem collisionSystem;
        private Camera camera;
        private MouseState previousMouseState;
        private MouseState currentMouseState;
        private int draggingLiveId = -1;
        /// <summary>
        /// Once set, this stays set until the next press, so the entity keeps following the cursor
        /// even if the cursor returns within the threshold of the start.
        /// </summary>
        private bool reachedDragThreshold = false;
        /// <summary>
        /// Both start values are recorded at the press, in screen pixels and world units
        /// respectively.
        /// </summary>
        private Vector3 mouseDragStart = Vector3.Zero;
        private Vector3 objectDragStart = Vector3.Zero;
        private float timeElapsed;

        public void Update(GameTime gameTime)
        {
            previousMouseState = currentMouseState;
            currentMouseState = Mouse.GetState();

            timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            //Handle audio
            currentVibrateVolume = MathHelper.SmoothStep(currentVibrateVolume, vibrateVolumeTarget, 0.2f);
            // SmoothStep at 0.2 closes about 10.4% of the remaining gap per call (0.2²·(3−2·0.2)).
            // Moving from 0 toward 0.6, the volume reaches about 0.062 after one frame.
            vibrate.Volume = currentVibrateVolume;
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            if (liveId == draggingLiveId)
            {
                // Dropping the drag here keeps OnProcessEntities from looking up an entity that no
                // longer exists.
                draggingLiveId = -1;
            }
        }

        /// <summary>
        /// Hit test that returns the first processed entity, in slot order, whose circle of
        /// diameter Aspect.Size contains the mouse; on a miss it returns -1 and null. The mouse
        /// position is divided by camera.Scale and shifted half a unit for the pivot. With scale
        /// 32, (48,48) becomes (1.5,1.5) and then (1,1), which hits an entity at (1,1) of size 1.
        /// </summary>
        private bool OnSomething(Vector3 mousePos, out int liveIdOut, out Placement placementOut, bool mouseInputNotReq = false)
        {
            placementOut = null;
            liveIdOut = -1;
            for (int i = 0; i < partitionIndex; i++)
            {
                int liveId = slotToLiveId[i];
                Entity entity = EntityManager.Main.GetEntityByLiveId(liveId);
                MouseInput input = inputComponents.GetComponentFor(entity);
                // Because && binds tighter than ||, any entity qualifies when mouseInputNotReq is
                // set; otherwise the entity needs an Active MouseInput.
                if (mouseInputNotReq || input != null && input.Active)
                {
                    Aspect aspect = aspectComponents.GetComponentFor(entity);
                    Placement placement = placementComponents.GetComponentFor(entity);
                    Vector3 localisedMousePos = mousePos / camera.Scale;
                    //Offset for pivot
                    localisedMousePos -= new Vector3(0.5f, 0.5f, 0);
                    float distance = Vector2.Distance(localisedMousePos.XY(), placement.Position.XY());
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
            EntityManager em = EntityManager.Main;
            Vector3 currentMousePos = new Vector3(currentMouseState.X, currentMouseState.Y, 0);

            int liveId;
            Placement placement;
            if (draggingLiveId == -1)
            {
                //Not currently dragging anything, left click may start a drag
                if (currentMouseState.LeftButton == ButtonState.Pressed)
                {
                    // The button state is tested, not a press edge, so sliding onto an entity with
                    // the button already held also starts a drag.
                    if (OnSomething(currentMousePos, out liveId, out placement))
                    {
                        reachedDragThreshold = false;
                        draggingLiveId = liveId;
                        mouseDragStart = currentMousePos;
                        objectDragStart = placement.Position;
                    }
                }
            }
            else
            {
                //Currently dragging something
                Entity entity = em.GetEntityByLiveId(draggingLiveId);
                MouseInput mi = inputComponents.GetComponentFor(entity);
                placement = placementComponents.GetComponentFor(entity);

                if (currentMouseState.LeftButton == ButtonState.Released)
                {
                    //Drag (click) completed
                    draggingLiveId = -1;
                    vibrateVolumeTarget = 0;

                    // Only a release that never passed the drag threshold counts as a click.
                    if (reachedDragThreshold == false && mi.Rotatable)
                    {
                        //Going to count as a rotate
                        entity.SendMessage(Message.EntanglementOriginator, Message.MouseRotate, this);
                        int integerOrientation = placement.IntegerOrientation;
                        integerOrientation++;
                        bool added;
                        Animation ai = (Animation)em.AddComponentToEntity(entity, ComponentReference.Animation, out added);
                        // This is one more quarter turn, in degrees: orientation 3 becomes 4 and
                        // targets 360. The Animation added to the entity then runs from the
                        // current OrientationAngle to that angle over RotationAnimationSeconds.
                        float targetAngle = integerOrientation * 90;
                        swoosh.Play();
                        ai.Setup(placement.OrientationAngle, targetAngle, RotationAnimationSeconds);
                    }
                }
                else
                {
                    //Dragging
                    Vector3 delta = currentMousePos - mouseDragStart;
                    // Delta is measured from the press point, not the previous frame, so the
                    // entity sits at objectDragStart plus the total movement and does not drift.
                    if (delta.Length() > minimumDragDelta || reachedDragThreshold)
                    {
                        reachedDragThreshold = true;
                        entity.SendMessage(Message.EntanglementOriginator, Message.MouseReposition, this);
                        // Screen pixels become world units here; with scale 32, a 64-pixel move
                        // shifts the entity by 2.
                        delta = delta / camera.Scale;
                        Vector3 targetPos = objectDragStart + delta;
                        placement.Position = targetPos;
                    }

                    if (reachedDragThreshold)
                    {
                        //Handle audio
                        float velocity = Vector2.Distance(new Vector2(currentMouseState.X, currentMouseState.Y),
                            new Vector2(previousMouseState.X, previousMouseState.Y));
                        // The target volume is cursor speed in pixels per frame divided by 5,
                        // capped at 0.6: a 2-pixel move gives 0.4, and a 10-pixel move gives 0.6.
                        vibrateVolumeTarget = MathHelper.Clamp(velocity / 5.0f, 0.0f, 0.6f);
                    }
                }
            }

            //Handle audio
            if (currentMouseState.LeftButton == ButtonState.Released)
            {
                // This runs on every release, even when nothing is being dragged, so the loop
                // always fades out once the button is up.
                vibrateVolumeTarget = 0;
            }
        }
    }
}
