using System.Collections.Generic;
using System.IO;

namespace Dalrolor.Core
{
    /// <summary>
    /// Boolean values keyed by a name id; a value never set reads as false.
    /// </summary>
    public class PropertyBagBase
    {
        private Dictionary<int, bool> values = new Dictionary<int, bool>();

        public bool IsEmpty { get { return values.Count == 0; } }

        public bool GetBooleanValue(int variableNameId)
        {
            bool value;
            values.TryGetValue(variableNameId, out value);
            return value;
        }

        public void SetValue(int variableNameId, bool value)
        {
            values[variableNameId] = value;
        }

        public void Clear()
        {
            values.Clear();
        }

        /// <summary>
        /// Layout: an Int32 count, then a name id and a boolean per value.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(values.Count);
            foreach (var pair in values)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }

        /// <summary>
        /// Replaces the contents with what Serialize wrote.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            values.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int variableNameId = reader.ReadInt32();
                values[variableNameId] = reader.ReadBoolean();
            }
        }
    }
}
