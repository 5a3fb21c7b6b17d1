namespace Dalrolor.Core
{
    internal static class MessageInfo
    {
        private static MessageFlags[] flags;

        static MessageInfo()
        {
            // One entry per message. Messages not listed here keep the zero flag value.
            flags = new MessageFlags[(int)Message.Count];

            flags[(int)Message.Collision] = MessageFlags.Persistable;
            flags[(int)Message.Emit] = MessageFlags.Persistable;
            flags[(int)Message.InputBegin] = MessageFlags.Persistable;
            flags[(int)Message.InputEnd] = MessageFlags.Persistable;
        }

        /// <summary>
        /// The message must be below Message.Count, or the array lookup throws.
        /// </summary>
        public static MessageFlags GetFlagsFor(Message message)
        {
            return flags[(int)message];
        }
    }
}
