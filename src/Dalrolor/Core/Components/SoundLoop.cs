/*
 * Holds a looping sound's cue name id and volume and writes them as a version byte, an Int32 and a
 * float, 9 bytes in all. IsDifferent and ApplyFromTemplate compare and copy both values against a
 * template.
 */
using System.IO;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// A looping sound (CueNameId, the DalrolorId of a sound name) played at Volume.
    /// </summary>
    public class SoundLoop : Component
    {
        private const byte CurrentVersion = 1;

        public SoundLoop() : base(ComponentTypeIds.SoundLoop)
        {
        }

        public int CueNameId { get; set; }
        public float Volume { get; set; }

        public override void Init()
        {
        }

        /// <summary>
        /// Resets nothing, so a reused SoundLoop keeps its last values until they are set again.
        /// </summary>
        public override void Reset()
        {
        }

        public override void Deserialize(BinaryReader reader)
        {
            // The version byte is read past and not checked.
            reader.ReadByte();
            CueNameId = reader.ReadInt32();
            Volume = reader.ReadSingle();
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(CueNameId);
            writer.Write(Volume);
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            SoundLoop soundLoop = template as SoundLoop;
            // Volume is compared exactly, so 0.5 and 0.50001 count as different.
            return CueNameId != soundLoop.CueNameId || Volume != soundLoop.Volume;
        }

        public override void ApplyFromTemplate(Component template)
        {
            SoundLoop soundLoop = template as SoundLoop;
            CueNameId = soundLoop.CueNameId;
            Volume = soundLoop.Volume;
        }
    }
}
