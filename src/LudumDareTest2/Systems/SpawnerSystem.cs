/*
 * Spawns an entity from each spawner's template once three conditions hold: its last spawn is
 * gone, the respawn delay has passed, and the hour of day falls inside its window. Update turns
 * frame time into 1/16-second ticks, which OnProcessEntities checks against each spawner's death
 * time. DoSpawn creates the entity at the spawner's position and marks the spawner occupied.
 */
using Microsoft.Xna.Framework;

using Dalrolor.Core;
using Dalrolor.Core.Components;
using Dalrolor.World;

namespace LudumDareTest2.Systems
{
    /// <summary>
    /// The system processes spawners and spawns their template when the timing restrictions allow it.
    /// </summary>
    internal class SpawnerSystem : EntitySystem
    {
        /// <summary>
        /// Sixteen ticks per second, so the 960 below is 60 seconds' worth of ticks.
        /// </summary>
        private const float TimeStep = 0.0625f;

        IComponentMapper<Placement> placementComponents;
        IComponentMapper<Spawner> spawnerComponents;

        float elapsedSoFar = 0.0f;
        uint totalAbsoluteTime = 0;

        /// <summary>
        /// Passes the Placement and Spawner type ids to the base system and fetches both component
        /// mappers once.
        /// </summary>
        public SpawnerSystem()
            : base(new int[] { ComponentTypeIds.Placement, ComponentTypeIds.Spawner }, null)
        {
            this.spawnerComponents = EntityManager.Main.GetComponentManager<Spawner>(ComponentTypeIds.Spawner);
            this.placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentTypeIds.Placement);            
        }

        public void Update(GameTime gameTime)
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            this.elapsedSoFar += delta;

            // Adds one tick for each whole TimeStep passed; the rest stays in elapsedSoFar.
            while (this.elapsedSoFar > TimeStep)
            {
                // The loop test is strict, so a frame that adds exactly 0.0625 seconds to an empty
                // remainder adds no tick until more time builds up.
                this.elapsedSoFar -= TimeStep;
                ++this.totalAbsoluteTime;
            }
        }

        protected override void OnProcessEntities()
        {
            EntityManager manager = EntityManager.Main;

            for (int i = 0; i < this.partitionIndex; ++i)
            {
                int liveId = this.slotToLiveId[i];
                Entity entity = manager.GetEntityByLiveId(liveId);

                Spawner spawner = this.spawnerComponents.GetComponentFor(entity);

                if (spawner.SpawnedEntityStillAlive == false)
                {
                    // Respawn delay in ticks, computed in long. An entity that died at tick 1000
                    // with a two-hour minimum gives 1000 + 1920 = 2920, and spawning waits until
                    // the count exceeds that.
                    long sinceEntityDead = spawner.AbsoluteTimeWhenEntityDied + (960L * spawner.MinimumHoursBeforeRespawn);

                    if (this.totalAbsoluteTime > sinceEntityDead)
                    {
                        // We can spawn
                        bool willSpawn = true;

                        // Check for restrictions
                        if (willSpawn)
                        {
                            // A span of 24 covers the whole day, so the time check is skipped.
                            if (spawner.HourSpanRestriction != 24) // If this spawner has no restrictions then just spawn
                            {
                                float hourOfDay = Universe.Main.GetHourTimeOfDay();

                                int finishingHour = spawner.HourOfDayRestriction + spawner.HourSpanRestriction;
                                // Windows that cross midnight are shifted by a day: start 22 with
                                // span 4 gives 26, and hour 1 becomes 25, which lies inside.
                                if (finishingHour > 24)
                                {
                                    if (hourOfDay < spawner.HourOfDayRestriction)
                                    {
                                        hourOfDay += 24;
                                    }
                                }

                                // Both bounds are exclusive, so an hour exactly equal to the start
                                // or the finish does not spawn.
                                willSpawn = hourOfDay < finishingHour && hourOfDay > spawner.HourOfDayRestriction;
                            }
                        }

                        if (willSpawn)
                        {
                            DoSpawn(spawner, entity);
                        }
                    }
                }
            }
        }

        private void DoSpawn(Spawner spawner, Entity spawnerEntity)
        {
            Placement placement = this.placementComponents.GetComponentFor(spawnerEntity);

            EntityManager manager = EntityManager.Main;

            Entity spawned = manager.AllocateForGeneratedContent(
                EntityTemplateManager.GetTemplateByDalrolorId(spawner.TemplateIdToSpawn), spawnerEntity.OwnerUniqueId);

            // The spawned entity is expected to carry a Placement, and its position and Is3D are
            // copied from the spawner's.
            Placement newPlacement = (Placement)spawned.GetComponent(ComponentTypeIds.Placement);

            newPlacement.Position = placement.Position;
            newPlacement.Is3D = placement.Is3D;

            // Keeps this spawner from spawning again until SpawnedEntityStillAlive is false once
            // more.
            spawner.SpawnedEntityStillAlive = true;
        }
    }
}
