/*
 * Eases each entity's Placement orientation toward an Animation's target angle and removes the
 * Animation once it finishes. Update stores the frame's elapsed seconds, and each processing pass
 * subtracts that value from every animation's remaining time, so Update has to run before
 * processing for the frame's time to count.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace LudumDareTest2.Systems
{
    class AnimationSystem : EntitySystem
    {
        private IComponentMapper<Animation> animationComponents;
        private IComponentMapper<Placement> placementComponents;

        public AnimationSystem()
            :base(new int[]{Animation.ComponentId,Placement.ComponentId})
        {
            animationComponents = EntityManager.Main.GetComponentManager<Animation>(Animation.ComponentId);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(Placement.ComponentId);
        }

        private float elapsed;
        public void Update(GameTime gameTime)
        {
            elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            return 0;
        }

        private List<Entity> removeWorkers = new List<Entity>();

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            
        }

        /// <summary>
        /// Finished entities are collected first and their Animation is removed after the loop, so
        /// the slot list is not changed while it is being walked.
        /// </summary>
        protected override void OnProcessEntities()
        {
            this.removeWorkers.Clear();

            EntityManager entityManager = EntityManager.Main;

            for(int i = 0; i < this.partitionIndex; i++)
            {
                int liveId = this.slotToLiveId[i];

                Entity entity = entityManager.GetEntityByLiveId(liveId);

                Animation animation = animationComponents.GetComponentFor(entity);
                Placement placement = placementComponents.GetComponentFor(entity);

                animation.SecondsRemaining -= this.elapsed;

                // On the last step the angle snaps exactly to FinalValue, however far the
                // subtraction went below zero.
                if (animation.SecondsRemaining <= 0)
                {
                    removeWorkers.Add(entity);
                    placement.OrientationAngle = animation.FinalValue;
                }
                else
                {
                    // percent falls from 1 to 0 as time runs out, so SmoothStep moves from
                    // InitialValue toward FinalValue. For example, easing from 0 to 90 degrees
                    // over 0.5 s with 0.25 s remaining gives percent 0.5 and an angle of 45.
                    float percent = animation.SecondsRemaining / animation.TotalSeconds;
                    float updatedValue = MathHelper.SmoothStep(animation.FinalValue, animation.InitialValue, percent);
                    placement.OrientationAngle = updatedValue;
                }
            }

            foreach (Entity removeWorker in removeWorkers)
            {
                Entity entity = removeWorker;
                entityManager.RemoveComponentFromEntity(entity,Animation.ComponentId);
            }
        }
    }
}
