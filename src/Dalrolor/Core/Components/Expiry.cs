/*
 * Stores an absolute expiry time in game time units, counted as 16 per second, which starts at the
 * largest uint value after Init or Reset and is saved after a version byte.
 */
using System;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Expiry : Component
    {
        const byte CurrentVersion = 1;
        public const uint TimeStep = 16;

        public Expiry() : base(ComponentTypeIds.Expiry)
        {
            
        }

        public UInt32 ExpireAbsoluteTime { get; set; }

        public void SetSecondsOutFromCurrentGameTime(UInt32 current, uint seconds)
        {
            // Converts seconds to units and adds them to current, e.g. current 1000 and 3 seconds
            // give 1048; in the default unchecked context the uint sum wraps if it passes
            // UInt32.MaxValue.
            ExpireAbsoluteTime = current + seconds * TimeStep;
        }

        public override void Init()
        {
            ExpireAbsoluteTime = UInt32.MaxValue;
        }

        public override void Reset()
        {
            ExpireAbsoluteTime = UInt32.MaxValue;
        }

        public override void Deserialize(BinaryReader reader)
        {
            byte version = reader.ReadByte();
            ExpireAbsoluteTime = reader.ReadUInt32();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(ExpireAbsoluteTime);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // Always reports a difference, so this component is never treated as matching its
            // template.
            return true;
        }

        public override void ApplyFromTemplate(Component template)
        {
            Expiry e = template as Expiry;
            ExpireAbsoluteTime = e.ExpireAbsoluteTime;
        }
    }
}
