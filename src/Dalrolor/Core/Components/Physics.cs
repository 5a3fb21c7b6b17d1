/*
 * A component that holds a body's mass and linear damping, writes them to and reads them from a
 * binary stream, and compares them with or copies them from a template Physics component.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Physics : Component
    {
        private const byte CurrentVersion = 1;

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

        public override void Deserialize(BinaryReader reader)
        {
            // Reads in the order Serialize writes: a version byte, then Mass, then LinearDamping,
            // nine bytes in all.
            reader.ReadByte(); // version currently unused
            Mass = reader.ReadSingle();
            LinearDamping = reader.ReadSingle();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(Mass);
            writer.Write(LinearDamping);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // Only the two stored values are compared; the entity argument is not consulted.
            Physics t = template as Physics;
            
            return (LinearDamping != t.LinearDamping ||
                    Mass != t.Mass);
        }

        public override void ApplyFromTemplate(Component template)
        {
            Physics p = template as Physics;

            Mass = p.Mass;
            LinearDamping = p.LinearDamping;
        }
    }
}
