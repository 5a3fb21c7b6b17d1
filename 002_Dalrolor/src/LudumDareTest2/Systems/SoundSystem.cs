/*
 * Plays one looping sound per entity that has SoundLoop and Placement, stored by live id. The
 * sound instance is created, set to loop, given its volume and started when the entity is added.
 * Each processing pass copies SoundLoop.Volume into it, so scripts such as SpeedToVolume take
 * effect. The instance is disposed when the entity is removed.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace LudumDareTest2.Systems
{
    class SoundSystem : EntitySystem 
    {
        IComponentMapper<Placement> placementComponents;
        IComponentMapper<SoundLoop> soundLoopComponents;
        /// <summary>
        /// Indexed by live id, so live ids must be below EntityManager.MaxEntities; a null slot
        /// means that entity has no sound.
        /// </summary>
        private SoundEffectInstance[] soundEffectInstance = new SoundEffectInstance[EntityManager.MaxEntities];

        public SoundSystem()
            : base(
                new int[]{SoundLoop.StaticTypeId,Placement.StaticTypeId}
        )
        {
            soundLoopComponents = EntityManager.Main.GetComponentManager<SoundLoop>(SoundLoop.StaticTypeId);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(Placement.StaticTypeId);
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            base.OnEntityRemoved(entity, liveId);
            var seff = soundEffectInstance[liveId];
            if (seff != null)
            {
                // The slot is cleared before disposal so it never holds a disposed instance.
                soundEffectInstance[liveId] = null;
                seff.Dispose();
            }
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            base.OnEntityAdded(entity, liveId);
            var soundLoop = soundLoopComponents.GetComponentFor(entity);
            soundEffectInstance[liveId] = Game1.GetSoundEffectForId(soundLoop.CueNameId).CreateInstance();
            soundEffectInstance[liveId].IsLooped = true;
            // The volume is set before Play so the sound starts at the component's level.
            UpdateSound(liveId,soundLoop);
            soundEffectInstance[liveId].Play();
        }

        private void UpdateSound(int liveId, SoundLoop soundLoop)
        {
            soundEffectInstance[liveId].Volume = soundLoop.Volume;
        }

        protected override void OnProcessEntities()
        {
            base.OnProcessEntities();

            var entityManager = EntityManager.Main;

            // Walks the same slot range of slotToLiveId that RenderSystem does, refreshing each
            // live sound's volume.
            for (int i = 0; i < partitionIndex; ++i)
            {
                int liveId = slotToLiveId[i];
                Entity entity = entityManager.GetEntityByLiveId(liveId);
                SoundLoop soundLoop = soundLoopComponents.GetComponentFor(entity);
                UpdateSound(liveId, soundLoop);
            }
        }
    }
}
