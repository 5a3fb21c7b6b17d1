/*
 * Component holding one absolute expiry time, counted in ticks of 1/16 s (TimeStep ticks per
 * second). A fresh or reset component holds uint.MaxValue, and SetSecondsOutFromCurrentGameTime
 * moves it to a number of seconds past a given tick. Its saved form is a version byte followed by
 * the time, and Deserialize must read them in that order.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Expiry : Component
    {
        private const byte CurrentVersion = 1;

        public const uint TimeStep = 16;

        public Expiry()
            : base ((int)ComponentGraph.Main.Expiry)
        {
        }

        public uint ExpireAbsoluteTime { get; set; }

        /// <summary>
        /// Updates ExpireAbsoluteTime based on current.
        /// </summary>
        public void SetSecondsOutFromCurrentGameTime(uint current, uint seconds)
        {
            // For example, current 100 and seconds 3 give 100 + 3 * 16 = 148.
            ExpireAbsoluteTime = current + seconds * TimeStep;
        }

        #region Component Interface

        public override void Init()
        {
            ExpireAbsoluteTime = uint.MaxValue;
        }

        public override void Reset()
        {
            ExpireAbsoluteTime = uint.MaxValue;
        }

        public override void Deserialize(System.IO.BinaryReader reader)
        {
            // Skip version
            reader.ReadByte();
            ExpireAbsoluteTime = reader.ReadUInt32();
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(ExpireAbsoluteTime);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            return true;
        }

        public override void ApplyFromTemplate(Component template)
        {
            // If template is not an Expiry, the as cast yields null and the next line throws
            // NullReferenceException.
            var castTemplate = template as Expiry;
            this.ExpireAbsoluteTime = castTemplate.ExpireAbsoluteTime;
        }

        #endregion
    }
}
