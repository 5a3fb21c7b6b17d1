/*
 * Component holding a display-name string id and a Unique flag. It is serialized as a version
 * byte, an Int32 name id and a bool. It differs from its template when either field differs, and
 * ApplyFromTemplate copies both fields.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Common : Component
    {
        private const byte CurrentVersion = 1;

        public Common()
            : base(ComponentTypeIds.Common)
        {
        }

        public bool Unique { get; set; }

        [CanonicalString("Name", CanonicalStringType.Display)]
        public int NameId { get; set; }

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            // Version byte, read and discarded.
            reader.ReadByte();
            NameId = reader.ReadInt32();
            Unique = reader.ReadBoolean();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(NameId);
            writer.Write(Unique);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // The `as` cast yields null for a template that is not a Common, so the template must
            // be a Common.
            Common realTemplate = template as Common;
            return (NameId != realTemplate.NameId || Unique != realTemplate.Unique);
        }

        public override void ApplyFromTemplate(Component template)
        {
            Common realTemplate = template as Common;
            NameId = realTemplate.NameId;
            Unique = realTemplate.Unique;
        }
    }
}
