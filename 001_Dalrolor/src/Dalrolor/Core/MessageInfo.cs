/*
 * Looks up per-message flags in an array indexed by the message's integer value. The static
 * constructor fills the array once, before first use.
 */
namespace Dalrolor.Core
{
    internal static class MessageInfo
    {
        private static MessageFlags[] flags;

        static MessageInfo()
        {
            // Every entry starts at the enum's zero value, so only the four messages set below are
            // marked Persistable.
            flags = new MessageFlags[(int)Message.MaxMessageTypes];

            flags[(int)Message.AddItemToInventory] = MessageFlags.Persistable;
            flags[(int)Message.SetVisible] = MessageFlags.Persistable;
            flags[(int)Message.AddTopic] = MessageFlags.Persistable;
            flags[(int)Message.SetFlag] = MessageFlags.Persistable;
        }

        /// <summary>
        /// The message must be below Message.MaxMessageTypes, or the array lookup throws.
        /// </summary>
        public static MessageFlags GetFlagsFor(Message message)
        {
            return flags[(int)message];
        }
    }
}
