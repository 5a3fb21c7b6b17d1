/*
 * Drives looping sounds from entity components. When an entity joins the system, a sound instance
 * is created from its SoundLoop cue and started; each processing pass copies the component's
 * volume to that instance; and removal disposes it. The instance array, keyed by live id, is the
 * only state that links these three callbacks.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework.Audio;

namespace LudumDareTest2.Systems
{
    /// <summary>
    /// Gives every entity with SoundLoop and Placement a looping SoundEffectInstance. The
    /// array is indexed by live id and sized to MaxEntities, so every live id has a slot.
    /// </summary>
    class SoundSystem : EntitySystem
    {
        IComponentMapper<Placement> placementComponents;
        IComponentMapper<SoundLoop> soundLoopComponents;
        SoundEffectInstance[] soundEffectInstance = new SoundEffectInstance[EntityManager.MaxEntities];

        public SoundSystem() : base(new int[] { ComponentTypeIds.SoundLoop, ComponentTypeIds.Placement }, null)
        {
            // Both mappers come from EntityManager.Main, which must exist before this system is
            // built.
            soundLoopComponents = EntityManager.Main.GetComponentManager<SoundLoop>(ComponentTypeIds.SoundLoop);
            placementComponents = EntityManager.Main.GetComponentManager<Placement>(ComponentTypeIds.Placement);
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            base.OnEntityRemoved(entity, liveId);

            SoundEffectInstance sei = soundEffectInstance[liveId];
            // A slot without an instance is skipped, so removal does nothing if no sound was
            // created.
            if (sei != null)
            {
                soundEffectInstance[liveId] = null;
                sei.Dispose();
            }
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            base.OnEntityAdded(entity, liveId);
            SoundLoop soundLoop = soundLoopComponents.GetComponentFor(entity);

            soundEffectInstance[liveId] = Game1.GetSoundEffectForId(soundLoop.CueNameId).CreateInstance();
            soundEffectInstance[liveId].IsLooped = true;

            // Volume is set before Play, so the loop starts at the component's level rather than
            // at the default.
            UpdateSound(liveId, soundLoop);

            soundEffectInstance[liveId].Play();
        }

        void UpdateSound(int liveId, SoundLoop soundLoop)
        {
            soundEffectInstance[liveId].Volume = soundLoop.Volume;
        }

        protected override void OnProcessEntities()
        {
            base.OnProcessEntities();

            EntityManager em = EntityManager.Main;

            // Volume is copied on every pass, so changes to SoundLoop.Volume are heard while the
            // sound plays.
            for (int i = 0; i < partitionIndex; ++i)
            {
                int liveId = slotToLiveId[i];
                Entity e = em.GetEntityByLiveId(liveId);
                SoundLoop soundLoop = soundLoopComponents.GetComponentFor(e);

                UpdateSound(liveId, soundLoop);
            }
        }
    }
}
