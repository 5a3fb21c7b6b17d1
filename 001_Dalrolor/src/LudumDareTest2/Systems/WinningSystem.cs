/*
 * Decides when the level is won by timing how long every laser receptor has stayed hit. On each
 * processing pass, each entity in contact adds the elapsed seconds stored by Update to its timer,
 * and any entity out of contact has its timer zeroed. The smallest receptor timer sets a looping
 * contact sound's volume and pitch, and sets Won once it exceeds one second. When any receptor is
 * unlit, or there are no receptors, the sound is disposed.
 */
using System;
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace LudumDareTest2.Systems
{
    //checks to see if a laser reciever has been activated for a given number of seconds (1 second) 

    class WinningSystem : EntitySystem
    {
        private SoundEffect soundEffect;


        public WinningSystem(ContentManager content)
            : base(new int[] { LaserInteractive.ComponentId })
        {
            laserComponents = EntityManager.Main.GetComponentManager<LaserInteractive>(LaserInteractive.ComponentId);

            soundEffect = content.Load<SoundEffect>("Audio\\MadeContact");
        }

        protected override void OnEntityRemoved(Entity entity, int liveId)
        {
            base.OnEntityRemoved(entity, liveId);

            // The removed slot's timer is zeroed, so a later entity in that slot starts from
            // nothing. Won is cleared only when partitionIndex is 1 after the base class has
            // handled the removal.
            timeContactMadePerSlot[liveId] = 0;
            
            if(partitionIndex == 1)
            {
                this.Won = false;
            }
        }

        protected override void OnEntityAdded(Entity entity, int liveId)
        {
            base.OnEntityAdded(entity, liveId);
            timeContactMadePerSlot[liveId] = 0;
        }

        /// <summary>
        /// Indexed by live id and sized to the entity manager's limit, so any live id fits.
        /// </summary>
        protected float[] timeContactMadePerSlot = new float[EntityManager.MaxEntities];

        private IComponentMapper<LaserInteractive> laserComponents;
        private float timeElapsed = 0;

        public void Update(GameTime gameTime)
        {
            this.timeElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        private const float timeToWin = 1.0f;//amount of time the laser has to be in contact
        /// <summary>
        /// Win threshold in seconds; it is also the time over which the sound ramps up to full
        /// volume and pitch.
        /// </summary>
        private const float secondsConsideredAWin = 1.0f;//how late can the timer start for a "win"(equal partial credit)

        private bool won = false;
        public bool Won { get { return won; } set { won = value; } }

        SoundEffectInstance soundEffectInstance;
        protected override void OnProcessEntities()
        {
            base.OnProcessEntities();

            // Stays at Single.MaxValue when no receptor is present, and the check below treats
            // that the same as no contact.
            float lowestTimeContact = Single.MaxValue;


            EntityManager entityManager = EntityManager.Main;
            for (int i = 0; i < this.partitionIndex; i++)
            {
                int liveId = slotToLiveId[i];
                Entity entity = entityManager.GetEntityByLiveId(liveId);

                LaserInteractive laserInteractive = laserComponents.GetComponentFor(entity);

                if (laserInteractive.MadeContact)
                {
                    timeContactMadePerSlot[liveId] += timeElapsed;
                }
                else
                {
                    timeContactMadePerSlot[liveId] = 0;
                }

                if (laserInteractive.LaserEffect == LaserEffect.Receptor)
                {
                    lowestTimeContact = Math.Min(timeContactMadePerSlot[liveId], lowestTimeContact);
                }
            }


            // For example, receptors at 0.6 s and 0.3 s give 0.3: volume and pitch are 0.3 and the
            // level is not yet won. Won is only ever set here, never cleared, so it stays true
            // after contact is lost.
            if ((lowestTimeContact > 0) &&(lowestTimeContact != Single.MaxValue))
            {

                bool justCreated = false;
                if (soundEffectInstance == null)
                {
                    soundEffectInstance = soundEffect.CreateInstance();
                    soundEffectInstance.IsLooped = true;
                    justCreated = true;
                }

                // XNA pitch ranges from -1 to 1, so clamping to 0..1 raises it from normal up to
                // one octave as contact lasts.
                soundEffectInstance.Volume = MathHelper.Clamp(lowestTimeContact / secondsConsideredAWin, 0.0f, 1.0f);
                soundEffectInstance.Pitch = MathHelper.Clamp(lowestTimeContact / secondsConsideredAWin, 0.0f, 1.0f);

                if (justCreated)
                {
                    soundEffectInstance.Play();
                }

                if (lowestTimeContact > secondsConsideredAWin)
                {
                    this.Won = true;
                }
            }
            else
            {
                if (soundEffectInstance != null)
                {
                    soundEffectInstance.Dispose();
                    soundEffectInstance = null;
                }
            }
        }
    }
}
