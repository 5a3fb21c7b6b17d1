/*
 * A component that stores an attachment point: a bone-name hash id, a flag for whether the bone is
 * used, and a 3D offset. Serialize and Deserialize must mirror each other field for field.
 * IsDifferent and ApplyFromTemplate compare or copy the same three fields against a template,
 * which must be an AttachmentPoint or the cast yields null.
 */
using System.IO;
using Dalrolor.Core.Components.Interfaces;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core.Components
{
    public class AttachmentPoint : Component
    {
        const byte CurrentVersion = 1;

        [CanonicalString("BoneName", CanonicalStringType.Hash)]
        public int BoneNameId { get; set; }

        public bool UseBone { get; set; }

        public Vector3 Offset { get; set; }

        public AttachmentPoint()
            : base(9)
        {
        }

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            byte version = reader.ReadByte();

            BoneNameId = reader.ReadInt32();
            UseBone = reader.ReadBoolean();
            // Vector3 is a struct, so its fields cannot be set through the Offset property; they
            // are filled in a local copy and assigned back whole.
            Vector3 offset = Vector3.Zero;
            offset.X = reader.ReadSingle();
            offset.Y = reader.ReadSingle();
            offset.Z = reader.ReadSingle();
            Offset = offset;
        }

        public override void Serialize(BinaryWriter writer)
        {
            // Each record takes 18 bytes: the version byte, a 4-byte id, a 1-byte bool and three
            // 4-byte floats.
            writer.Write((byte)CurrentVersion);

            writer.Write(BoneNameId);
            writer.Write(UseBone);
            writer.Write(Offset.X);
            writer.Write(Offset.Y);
            writer.Write(Offset.Z);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            var other = template as AttachmentPoint;

            bool result = BoneNameId != other.BoneNameId ||
                          UseBone != other.UseBone ||
                          Offset != other.Offset;
            return result;
        }

        public override void ApplyFromTemplate(Component template)
        {
            var other = template as AttachmentPoint;

            BoneNameId = other.BoneNameId;
            UseBone = other.UseBone;
            Offset = other.Offset;
        }
    }
}
