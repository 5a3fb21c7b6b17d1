/*
 * A component holding one Active flag, written as a version byte followed by a one-byte bool, so
 * each record is two bytes; the template methods compare or copy only that flag.
 */
using System.IO;
using Dalrolor.Core.Components.Interfaces;

namespace Dalrolor.Core.Components
{
    public class Input : Component
    {
        const byte CurrentVersion = 1;

        public bool Active { get; set; }

        public Input()
            : base(10)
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

            Active = reader.ReadBoolean();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)CurrentVersion);

            writer.Write(Active);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // The template must be an Input; any other type makes the cast yield null and the next
            // line throw.
            var other = template as Input;

            bool result = Active != other.Active;
            return result;
        }

        public override void ApplyFromTemplate(Component template)
        {
            var other = template as Input;

            Active = other.Active;
        }
    }
}
