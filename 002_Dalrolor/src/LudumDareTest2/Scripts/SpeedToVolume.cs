/*
 * Runs on each update and sets the entity's looping sound volume from its speed: 0.01 times the
 * cached velocity length, clamped to 0 through 1. A speed of 50 gives 0.5, and 100 or more gives
 * full volume. Entities missing either component are left unchanged.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;
using System;

namespace LudumDareTest2.Scripts
{
    class SpeedToVolume : IEntityScript
    {
        const float SpeedToVolumeFactor = 0.01f;

        public ScriptFlags ScriptFlags { get { return ScriptFlags.InvokeOnUpdate; } }

        public void Update(Entity e, GameTime gameTime)
        {
            Placement p = (Placement)e.GetComponent(Placement.StaticTypeId);
            SoundLoop s = (SoundLoop)e.GetComponent(SoundLoop.StaticTypeId);
            if (p != null && s != null)
                s.Volume = MathHelper.Clamp(SpeedToVolumeFactor*p.CachedVelocity.Length(), 0, 1);
        }

        /// <summary>
        /// Handles no messages and always returns 0.
        /// </summary>
        public int SendMessage(Entity target, Message message, ref MessageData data, Object sender)
        {
            return 0;
        }
    }
}
