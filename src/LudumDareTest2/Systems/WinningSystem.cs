/*
 * Decides when a level is won from laser contact. For every LaserInteractive entity it accumulates
 * how long contact has lasted without a break; the shortest of these among Receptors drives a
 * looping contact sound whose volume and pitch rise with it, and sets Won once it passes
 * timeToWin. Update must run before each processing pass so the frame's elapsed seconds are
 * current.
 */
using System;
using System.Linq;
using Dalrolor.Core;
using Microsoft.Xna.Framework;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace LudumDareTest2.Systems
{
    class WinningSystem : EntitySystem
    {
        private IComponentMapper<LaserInteractive> laserComponents;
        private SoundEffect soundEffect;

        const float timeToWin = 1.0F;
        const float secondsConsideredAWin = 1.0F;

        /// <summary>
        /// Indexed by live id: seconds of unbroken contact, reset to 0 when an entity is added or
        /// removed.
        /// </summary>
        protected float[] timeContactMadePerSlot = new float[EntityManager.MaxEntities];
        float timeElapsed;

        public WinningSystem(ContentManager content)
            : base(new int[] { ComponentTypeIds.LaserInteractive }, null)
        {
            this.laserComponents = EntityManager.Main.GetComponentManager<LaserInteractive>(ComponentTypeIds.LaserInteractive);
            this.soundEffect = content.Load<SoundEffect>("Audio\\MadeContact");
        }


        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            base.OnEntityRemoved(entity, liveId);
            timeContactMadePerSlot[liveId] = 0;
            if (this.partitionIndex == 1)
                this.Won = false;
        }
        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            base.OnEntityAdded(entity, liveId);
            timeContactMadePerSlot[liveId] = 0;
        }


        public void Update(GameTime gameTime)
        {
            // Stores only this frame's elapsed time; the running sums live in
            // timeContactMadePerSlot.
            this.timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public bool Won { get; set; }

        SoundEffectInstance soundEffectInstance;
        protected override void OnProcessEntities()
        {
            base.OnProcessEntities();
            // float.MaxValue marks that no Receptor was seen.
            float minTime = float.MaxValue;
            EntityManager entityManager = EntityManager.Main;

            for (int i = 0; i < this.partitionIndex; i++)
            {
                int liveId = slotToLiveId[i];
                Entity entity = entityManager.GetEntityByLiveId(liveId);
                
                LaserInteractive interactive = laserComponents.GetComponentFor(entity);
               
                if (interactive.MadeContact)
                {
                    timeContactMadePerSlot[liveId] += this.timeElapsed;
                }
                else
                {
                    // Any break in contact restarts that entity's count at zero.
                    timeContactMadePerSlot[liveId] = 0;
                }
                if (interactive.LaserEffect == LaserEffect.Receptor)
                {
                    minTime = Math.Min(timeContactMadePerSlot[liveId], minTime);
                }
            }
            // With receptors at 0.4 and 0.8 seconds, minTime is 0.4 and volume and pitch are 0.4;
            // one receptor without contact makes minTime 0 and stops the sound.
            if (minTime > 0 && minTime != float.MaxValue)
            {
                bool play = false;
                if (soundEffectInstance == null)
                {
                    soundEffectInstance = soundEffect.CreateInstance();
                    soundEffectInstance.IsLooped = true;
                    
                    play = true;
                }
                soundEffectInstance.Volume = MathHelper.Clamp(minTime / secondsConsideredAWin, 0, 1);
                soundEffectInstance.Pitch = MathHelper.Clamp(minTime / secondsConsideredAWin, 0, 1);
                if (play)
                    soundEffectInstance.Play();

                // Won is set here but never cleared in this method.
                if (minTime > timeToWin)
                {
                    this.Won = true;
                }
            }
            else if (soundEffectInstance != null)
            {
                // Disposing releases the instance; the next contact creates and plays a new one.
                soundEffectInstance.Dispose();
                soundEffectInstance = null;
            }
        }
    }
}
