/*
 * Respawns an entity from a spawner's template once its spawned entity is gone, enough time has
 * passed and the hour of day falls in the spawner's window. Update turns elapsed game time into
 * this system's own count of 1/16 s ticks, and without Update calls that count never moves.
 * OnProcessEntities checks each entity in the processed slots against the count and calls DoSpawn,
 * which creates the entity at the spawner's position.
 */
using Microsoft.Xna.Framework;
using Dalrolor.Core;
using Dalrolor.Core.Components;

namespace LudumDareTest2.Systems
{
    class SpawnerSystem : EntitySystem
    {
        const float TimeStep = 1.0f / 16.0f;
        IComponentMapper<Placement> placementComponents;
        IComponentMapper<Spawner> spawnerComponents;

        float elapsedSoFar = 0;
        // Actually in 16ths of a second
        uint totalAbsoluteTime = 0;

        public SpawnerSystem() : base(new int[] {(int)ComponentGraph.Main.Placement, (int)ComponentGraph.Main.Spawner})
        {
            spawnerComponents = EntityManager.Main.GetComponentManager<Spawner>((int)ComponentGraph.Main.Spawner);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>((int)ComponentGraph.Main.Placement);
        }

        public void Update(GameTime gameTime)
        {
            elapsedSoFar += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Strict comparison: a remainder exactly equal to TimeStep waits for the next frame.
            // For example, 0.1 s adds one tick and leaves 0.0375 s.
            while (elapsedSoFar > TimeStep)
            {
                elapsedSoFar -= TimeStep;
                totalAbsoluteTime++;
            }
        }

        protected override void OnProcessEntities()
        {
            var entityManager = EntityManager.Main;
            for (int i = 0; i < partitionIndex; i++)
            {
                var liveId = slotToLiveId[i];
                var entity = entityManager.GetEntityByLiveId(liveId);
                var spawner = spawnerComponents.GetComponentFor(entity);

                // Check if it needs to spawn again
                if (!spawner.SpawnedEntityStillAlive)
                {
                    // 16 * 60 ticks is 60 s, so each hour of MinimumHoursBeforeRespawn counts as
                    // 960 ticks; a death at tick 1000 with 2 hours gives 2920, and spawning starts
                    // once the count passes it. The 60L makes the sum long.
                    var absoluteTimeOfLatestSpawnAttempt = (long)(spawner.AbsoluteTimeWhenEntityDied +
                        16 * 60L * spawner.MinimumHoursBeforeRespawn);
                    if (totalAbsoluteTime > absoluteTimeOfLatestSpawnAttempt)
                    {
                        // Check time of day
                        var criteriaMet = true;
                        // A span of 24 skips the hour check entirely.
                        if (criteriaMet && spawner.HourSpanRestriction != 24)
                        {
                            var hourTime = Dalrolor.World.Universe.Main.GetHourTimeOfDay();
                            int spawnerEnd = spawner.HourOfDayRestriction + spawner.HourSpanRestriction;
                            // Windows past midnight: start 22 and span 4 give end 26, so hour 1
                            // becomes 25 and passes 22 < 25 < 26. Both bounds are exclusive, so
                            // hour 22 itself fails.
                            if (spawnerEnd > 24 && hourTime < spawner.HourOfDayRestriction)
                            {
                                hourTime += 24;
                            }
                            criteriaMet = hourTime < spawnerEnd && hourTime > spawner.HourOfDayRestriction;
                        }

                        if (criteriaMet)
                        {
                            DoSpawn(spawner, entity);
                        }
                    }
                }

            }
        }

        void DoSpawn(Spawner spawner, Entity spawnerEntity)
        {
            var placementComponent = placementComponents.GetComponentFor(spawnerEntity);

            var entityManager = EntityManager.Main;
            // The new entity takes the spawner entity's owner unique id, then gets the spawner's
            // Position and Is3D setting.
            var newEntity = entityManager.AllocateForGeneratedContent(
                EntityTemplateManager.GetTemplateByDalrolorId(spawner.TemplateIdToSpawn),
                spawnerEntity.OwnerUniqueId);

            var newEntityP = (Placement)newEntity.GetComponent((int)ComponentGraph.Main.Placement);
            newEntityP.Position = placementComponent.Position;
            newEntityP.Is3D = placementComponent.Is3D;

            // This is not strictly true, but will create an even ammount of spiders and flies.
            spawner.SpawnedEntityStillAlive = true;
        }
    }
}
