/*
 * Holds an entity's display-name string id and a uniqueness flag. It writes them to a save stream
 * after a one-byte version and reads them back in the same order. It also compares them with, or
 * copies them from, a template component of the same kind.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Common : Component
    {
        private const byte CurrentVersion = 1;

        public Common() : base(ComponentId.Common)
        {
        }
        private bool _Unique;
        public bool Unique
        {
            get { return _Unique; }
            set { _Unique = value; }
        }
        private int _NameId;
        [CanonicalString("Name", CanonicalStringType.Display)]
        public int NameId
        {
            get { return _NameId; }
            set { _NameId = value; }
        }
        public override void Init()
        {
        }
        public override void Reset()
        {
        }
        public override void Deserialize(BinaryReader reader)
        {
            // The version byte is read so the stream moves past it; the fields below are parsed
            // the same way whatever it holds, NameId as an Int32 and then Unique as a Boolean,
            // matching Serialize.
            byte version = reader.ReadByte();

            // If you make changes to the info stored in a save game, be sure to bump the version.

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
            // The template must be a Common, since `as` yields null for any other component type
            // and the field reads below would then throw.
            Common otherCommon = template as Common;
            bool result = NameId != otherCommon.NameId || Unique != otherCommon.Unique;
            return result;
        }

        public override void ApplyFromTemplate(Component template)
        {
            Common otherCommon = template as Common;
            NameId = otherCommon.NameId;
            Unique = otherCommon.Unique;
        }
    }
}
