/*
 * Plays timed orientation animations. Update stores the last frame's elapsed seconds, and each
 * processing pass subtracts that time from every entity's Animation and eases its
 * Placement.OrientationAngle from InitialValue toward FinalValue. When an animation runs out, the
 * angle is set exactly to FinalValue and the Animation component is removed after the loop. Update
 * has to run before processing in each frame, because processing reuses whatever value Update
 * stored last.
 */
using System;
using System.Collections.Generic;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Systems
{
	class AnimationSystem : EntitySystem
	{
        IComponentMapper<Animation> animationComponents;
        IComponentMapper<Placement> placementComponents;

		public AnimationSystem()
			: base(new int[] { ComponentTypeIds.Animation, ComponentTypeIds.Placement }, null)
		{
            animationComponents = EntityManager.Main.GetComponentManager<Animation>(ComponentTypeIds.Animation);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentTypeIds.Placement);
		}

        float elapsed = 0;

        public void Update(GameTime gameTime)
        {
            // elapsed is not cleared after use, so two processing passes without an Update in
            // between both subtract the same time.
            elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Entities whose animation finished in this pass; the list is cleared at the start of each
        /// pass.
        /// </summary>
        List<Entity> removeWorkers = new List<Entity>();

        protected override int OnHandleMessage(Entity target, Message message, ref MessageData data, Object sender)
        {
            return 0;
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
        }

        protected override void OnProcessEntities()
        {
            removeWorkers.Clear();
            EntityManager entityManager = EntityManager.Main;

            for (int i = 0; i < partitionIndex; i++)
            {
                int liveId = slotToLiveId[i];
                Entity entity = entityManager.GetEntityByLiveId(liveId);
                Animation animation = animationComponents.GetComponentFor(entity);

                Placement placement = placementComponents.GetComponentFor(entity);
                animation.SecondsRemaining -= elapsed;

                if (animation.SecondsRemaining <= 0.0f)
                {
                    // We are done!
                    removeWorkers.Add(entity);

                    // Finishing snaps the angle to FinalValue, so a large last time step cannot
                    // leave the angle short of it.
                    placement.OrientationAngle = animation.FinalValue;
                    continue;
                }

                // percentage falls from 1 to 0, and SmoothStep runs from FinalValue to
                // InitialValue, so the angle moves from Initial to Final. With Initial 0, Final
                // 1.6 and a quarter of the time left, SmoothStep's weight at 0.25 is 0.15625,
                // giving 1.6 - 1.6*0.15625 = 1.35.
                float percentage = animation.SecondsRemaining / animation.TotalSeconds;
                float newOrientation = MathHelper.SmoothStep(animation.FinalValue, animation.InitialValue, percentage);

                // Apply our value to our model.
                placement.OrientationAngle = newOrientation;                
            }

            // Components are removed only after the loop has finished walking slotToLiveId.
            foreach (Entity removed in removeWorkers)
            {
                entityManager.RemoveComponentFromEntity(removed, ComponentTypeIds.Animation);
            }
        }
	}
}
