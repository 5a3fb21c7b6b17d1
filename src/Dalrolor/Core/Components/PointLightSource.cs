/*
 * Holds a point light's range, intensity and colour, and keeps them in step with a template or a
 * binary stream. Serialize writes a version byte, then range, intensity and the packed colour, and
 * Deserialize reads them back in that same order. IsDifferent reports a change when any of the
 * three values differs from the template.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// Defaults: white, range 5, intensity 1.
    /// </summary>
    public class PointLightSource : Component
    {
        /// <summary>
        /// Deserialize and ApplyFromTemplate each overwrite all three of these defaults.
        /// </summary>
        public PointLightSource() : base(ComponentTypeIds.PointLightSource) 
        {
            Color = Color.White;
            Range = 5; // world units
            Intensity = 1.0f;
        }

        private const byte CurrentVersion = 1;

        public float Range { get; set; }
        public float Intensity { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// Init and Reset do nothing, so the defaults come only from the constructor.
        /// </summary>
        public override void Init()
        {
        
        }

        public override void Reset()
        {
        
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version is read but not checked; the layout is range, intensity, packed colour,
            // as Serialize writes it.
            var version = reader.ReadByte();
            Range = reader.ReadSingle();
            Intensity = reader.ReadSingle();
            // Setting PackedValue replaces all four channels, so the starting White is
            // overwritten.
            var color = Color.White;
            color.PackedValue = reader.ReadUInt32();
            Color = color;
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Range);
            writer.Write(Intensity);
            // The colour goes out as one 32-bit value holding all four channels, alpha included.
            writer.Write(Color.PackedValue);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            var otherComponent = template as PointLightSource;
            // Floats are compared exactly, so a range of 5 against 5.0001 counts as different.
            return Range != otherComponent.Range
            || Intensity != otherComponent.Intensity
            || Color != otherComponent.Color;

        }

        public override void ApplyFromTemplate(Component template)
        {
            var templateComponent = template as PointLightSource;
            // All three values that IsDifferent compares are copied, so right after this
            // IsDifferent returns false.
            Range = templateComponent.Range;
            Intensity = templateComponent.Intensity;
            Color = templateComponent.Color;
        }
    }
}
