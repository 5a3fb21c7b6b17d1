/*
 * Component holding a single Active flag. It serializes as a version byte followed by the Boolean,
 * and can be compared with, or copied from, an Input template.
 */
using Dalrolor.Core;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Input : Component
    {
        private const byte CurrentVersion = 1;

        public Input()
            : base(ComponentTypeIds.Input)
        {
        }

        public bool Active { get; set; }

        #region IEntityComponent Members

        public override void Init()
        {
        }

        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version byte is read but not checked.
            reader.ReadByte();  // skip version
            Active = reader.ReadBoolean();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Active);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // See if this entitiy differs from the template.
            var input = template as Input;
            // The template must be an Input; any other type makes as return null, and this line
            // throws NullReferenceException.
            return Active != input.Active;
        }

        public override void ApplyFromTemplate(Component template)
        {
            // Copy data from the template into this one.
            var input = template as Input;
            Active = input.Active;
        }


        #endregion
    }
}
