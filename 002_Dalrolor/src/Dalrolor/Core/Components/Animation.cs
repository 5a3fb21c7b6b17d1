/*
 * Holds a timed change of one float from a start value to an end value, along with the full
 * duration and the seconds still left. Setup loads all four values at once, and ApplyFromTemplate
 * copies the same four from another Animation. In this document the mouse-input system adds one to
 * an entity on a click and calls Setup to turn it a quarter over 0.25 seconds.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Dalrolor.Core.Components
{
    public class Animation : Component
    {
        public Animation() : base((int)ComponentTypeId.Animation) { }

        private const byte CurrentVersion = 1;

        public float FinalValue { get; set; }
        public float InitialValue { get; set; }
        public float SecondsRemaining { get; set; }
        public float TotalSeconds { get; set; }

        /// <summary>
        /// The countdown starts full because SecondsRemaining is set equal to TotalSeconds. For
        /// example, Setup(90, 180, 0.25) leaves 0.25 of 0.25 seconds to go.
        /// </summary>
        public void Setup(float initialValue, float finalValue, float seconds)
        {
            FinalValue = finalValue;
            InitialValue = initialValue;
            TotalSeconds = seconds;
            SecondsRemaining = seconds;
        }

        public override void Init()
        {
          
        }

        public override void Reset()
        {
      
        }

        public override void Deserialize(BinaryReader reader)
        {
            var version = reader.ReadByte();

            throw new NotImplementedException();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);

            throw new NotImplementedException();
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // The template must be an Animation, or otherComponent is null on the next line.
            var otherComponent = template as Animation;
            return FinalValue != otherComponent.FinalValue;
        }

        public override void ApplyFromTemplate(Component template)
        {
            var templateComponent = template as Animation;
            FinalValue = templateComponent.FinalValue;
            InitialValue = templateComponent.InitialValue;
            TotalSeconds = templateComponent.TotalSeconds;
            SecondsRemaining = templateComponent.SecondsRemaining;
        }
    }
}
