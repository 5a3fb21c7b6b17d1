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
            get { return ScriptFlags.InvokeOnUpdate; }
        }

        public void Update(Entity e, GameTime gameTime)
        {
            // Component ids 3 and 17 are the ones SoundSystem maps to Placement and SoundLoop.
            Placement placement = (Placement)e.GetComponent(3);
            SoundLoop soundLoop = (SoundLoop)e.GetComponent(17);

            if (placement != null && soundLoop != null)
            {
                // Speed is scaled by 0.01 and clamped to [0,1], so speed 40 gives 0.4 and full
                // volume is reached at speed 100.
                soundLoop.Volume = MathHelper.Clamp(SpeedToVolumeFactor * placement.CachedVelocity.Length(), 0.0f, 1.0f);
            }
        }

        public int SendMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            return 0;
        }
    }
}
