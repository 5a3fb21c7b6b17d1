using System.IO;

namespace Dalrolor.Core
{
    /// <summary>
    /// The payload of a message, passed by ref so that a handler can answer through it. Only Int32
    /// is persisted; Handled is set by the handler that took the message.
    /// </summary>
    public struct MessageData
    {
        public int Int32;
        public bool Handled;

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Int32);
        }

        public void Deserialize(BinaryReader reader)
        {
            Int32 = reader.ReadInt32();
        }
    }
}
