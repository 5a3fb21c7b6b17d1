/*
 * Looks up a message's flags by using its int value as an index into a fixed table, so entry n
 * belongs to the message whose value is n, from 0 to 13. A value outside that range throws
 * IndexOutOfRangeException.
 */
namespace Dalrolor.Core
{
    static class MessageInfo
    {
        private static MessageFlags[] flags = new MessageFlags[]
        {
            /*0:*/  MessageFlags.None,
            /*1:*/  MessageFlags.Persistable,
            /*2:*/  MessageFlags.None,
            /*3:*/  MessageFlags.Persistable,
            /*4:*/  MessageFlags.None,
            /*5:*/  MessageFlags.None,
            /*6:*/  MessageFlags.None,
            /*7:*/  MessageFlags.None,
            /*8:*/  MessageFlags.Persistable,
            /*9:*/  MessageFlags.None,
            /*10:*/  MessageFlags.Persistable,
            /*11:*/  MessageFlags.None,
            /*12:*/  MessageFlags.None,
            /*13:*/  MessageFlags.None,
        };

        public static MessageFlags GetFlagsFor(Message message)
        {
            return flags[(int)message];
        }
    }
}
