/*
 * Holds a piece's look and writes it as a version byte, a packed tint, a bounding-type byte, a
 * size float and a model name id, which is 14 bytes in all. IsDifferent and ApplyFromTemplate
 * compare and copy the same four values against a template.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// How a piece looks: its texture (ModelNameId, the DalrolorId of a texture name), tint, size
    /// in cells and bounding shape.
    /// </summary>
    public class Aspect : Component
    {
        private const byte CurrentVersion = 1;

        public Aspect() : base(ComponentTypeIds.Aspect)
        {
            // Drawn additively, so a white tint shows the texture as it is.
            Tint = Color.White;
        }

        public Color Tint { get; set; }
        public BoundingVolumeType BoundingVolumeType { get; set; }
        public float Size { get; set; }
        public int ModelNameId { get; set; }

        public override void Init()
        {
        }

        /// <summary>
        /// Resets nothing, so a reused Aspect keeps its last owner's values until ApplyFromTemplate
        /// or Deserialize overwrites them.
        /// </summary>
        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version byte is read past, and the layout below is read whatever it holds.
            reader.ReadByte();
            Tint = new Color { PackedValue = reader.ReadUInt32() };
            BoundingVolumeType = (BoundingVolumeType)reader.ReadByte();
            Size = reader.ReadSingle();
            ModelNameId = reader.ReadInt32();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Tint.PackedValue);
            writer.Write((byte)BoundingVolumeType);
            writer.Write(Size);
            writer.Write(ModelNameId);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // The template must be an Aspect. Size is compared exactly, so any float difference
            // counts as a change.
            Aspect aspect = template as Aspect;
            return Tint != aspect.Tint || BoundingVolumeType != aspect.BoundingVolumeType
                || Size != aspect.Size || ModelNameId != aspect.ModelNameId;
        }

        public override void ApplyFromTemplate(Component template)
        {
            Aspect aspect = template as Aspect;
            Tint = aspect.Tint;
            BoundingVolumeType = aspect.BoundingVolumeType;
            Size = aspect.Size;
            ModelNameId = aspect.ModelNameId;
        }
    }
}
