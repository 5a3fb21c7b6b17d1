/*
 * Each update, sets an entity's SoundLoop volume from its Placement's cached speed, and takes no
 * action on any message.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

namespace LudumDareTest2.Scripts
{
    class SpeedToVolume : IEntityScript
    {
        private const float SpeedToVolumeFactor = 0.01f;

        public ScriptFlags ScriptFlags
        {
            // Only the update flag is returned, so this script asks to be run on update and for
            // nothing else.
            get { return ScriptFlags.InvokeOnUpdate; }
        }

        public void Update(Entity e, GameTime gameTime)
        {
            Placement placement = (Placement)e.GetComponent(ComponentTypeIds.Placement);
            SoundLoop soundLoop = (SoundLoop)e.GetComponent(ComponentTypeIds.SoundLoop);

            // An entity lacking either component is skipped without error.
            if (placement != null && soundLoop != null)
            {
                // Speed is scaled by 0.01 and clamped to [0,1], so speed 40 gives 0.4 and full
                // volume is reached at speed 100.
                soundLoop.Volume = MathHelper.Clamp(SpeedToVolumeFactor * placement.CachedVelocity.Length(), 0.0f, 1.0f);
            }
        }

        public int SendMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            // Every message gets 0 and leaves the entity unchanged.
            return 0;
        }
    }
}
