/*
 * Holds a body's mass and linear damping as a component, writes them to a versioned binary record,
 * and compares or copies them against a template Physics component.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Physics : Component
    {
        const byte CurrentVersion = 1;

        public Physics() : base(ComponentTypeIds.Physics)
        {
        }

        public float Mass { get; set; }
        public float LinearDamping { get; set; }

        
        public override void Init()
        {
        }

        public override void Reset()
        {
        
        }

        /// <summary>
        /// Reads in the order Serialize writes: a version byte, then Mass and LinearDamping as
        /// 4-byte floats, 9 bytes in all; the version is read but not checked.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            Mass = reader.ReadSingle();
            LinearDamping = reader.ReadSingle();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Mass);
            writer.Write(LinearDamping);
        }

        /// <summary>
        /// True when either value differs from the template; the template must be a Physics,
        /// because a failed as-cast gives null and the field access then throws.
        /// </summary>
        public override bool IsDifferent(Entity entity, Component template)
        {
            Physics derivedTemplate = template as Physics;
            bool result = LinearDamping != derivedTemplate.LinearDamping
               || Mass != derivedTemplate.Mass;

            return result;
        }

        public override void ApplyFromTemplate(Component template)
        {
            Physics derivedTemplate = template as Physics;
            Mass = derivedTemplate.Mass;
            LinearDamping = derivedTemplate.LinearDamping;
        }
    }
}
