/*
 * Holds an ordered list of script ids and writes it as a version byte, an Int16 count and an Int32
 * per id, so three ids take 1 + 2 + 12 = 15 bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// The ids of the scripts (registered in EntityManager.Scripts) attached to an entity.
    /// </summary>
    public class Scripts : Component
    {
        private const byte CurrentVersion = 1;

        private List<int> scriptIds = new List<int>();

        public Scripts() : base(ComponentTypeIds.Scripts)
        {
        }

        public void AddScriptId(int scriptId)
        {
            scriptIds.Add(scriptId);
        }

        public List<int> GetScriptIds()
        {
            // Returns the list itself, not a copy, so changes made by the caller change the
            // component.
            return scriptIds;
        }

        public override void Init()
        {
        }

        public override void Reset()
        {
            scriptIds.Clear();
        }

        public override void Deserialize(BinaryReader reader)
        {
            reader.ReadByte();
            // Clearing first keeps the ids applied from the template from being doubled when saved
            // ids are read over them.
            scriptIds.Clear();
            int count = reader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                scriptIds.Add(reader.ReadInt32());
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write((short)scriptIds.Count);
            foreach (int scriptId in scriptIds)
            {
                writer.Write(scriptId);
            }
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            // Order counts: [1, 2] and [2, 1] differ.
            return !scriptIds.SequenceEqual((template as Scripts).scriptIds);
        }

        public override void ApplyFromTemplate(Component template)
        {
            scriptIds.Clear();
            // Copies the ids, so the component's list and the template's list stay separate.
            scriptIds.AddRange((template as Scripts).scriptIds);
        }
    }
}
