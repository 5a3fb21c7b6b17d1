/*
 * Component holding a bone name hash, a flag for whether the bone is used, and a 3D offset. It
 * serializes as a version byte, the Int32 bone id, a Boolean and three Singles in X, Y, Z order.
 * It can be compared with, or copied from, a template AttachmentPoint.
 */
using Dalrolor.Core;
using Microsoft.Xna.Framework;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class AttachmentPoint : Component
    {
        private const byte CurrentVersion = 1;

        public AttachmentPoint()
            : base(ComponentTypeIds.AttachmentPoint)
        {
        }

        [CanonicalString("BoneName", CanonicalStringType.Hash)]
        public int BoneNameId { get; set; }

        public bool UseBone { get; set; }

        public Vector3 Offset { get; set; }

        #region IEntityComponent Members

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version is not checked; every version is read with this field layout.
            reader.ReadByte();  // skip version
            BoneNameId = reader.ReadInt32();
            UseBone = reader.ReadBoolean();
            // The offset is built in a local because Offset is a struct-typed property, and
            // assigning Offset.X directly would not compile.
            var offset = Vector3.Zero;
            offset.X = reader.ReadSingle();
            offset.Y = reader.ReadSingle();
            offset.Z = reader.ReadSingle();
            Offset = offset;
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(BoneNameId);
            writer.Write(UseBone);
            // The field order must match Deserialize exactly.
            writer.Write(Offset.X);
            writer.Write(Offset.Y);
            writer.Write(Offset.Z);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // See if this entitiy differs from the template.
            var attachmentPoint = template as AttachmentPoint;
            // The template must be an AttachmentPoint: as yields null for any other type, and this
            // line then throws NullReferenceException. Offsets compare component by component with
            // exact float equality.
            return BoneNameId != attachmentPoint.BoneNameId
                || UseBone != attachmentPoint.UseBone
                || Offset != attachmentPoint.Offset;
        }

        public override void ApplyFromTemplate(Component template)
        {
            // Copy data from the template into this one.
            var attachmentPoint = template as AttachmentPoint;
            // Vector3 is a struct, so the offset is copied by value.
            BoneNameId = attachmentPoint.BoneNameId;
            UseBone = attachmentPoint.UseBone;
            Offset = attachmentPoint.Offset;
        }


        #endregion
    }
}
