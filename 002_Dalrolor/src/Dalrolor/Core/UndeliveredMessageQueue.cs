/*
 * Holds messages for later delivery, each with its target unique id and data, so they can be sent
 * again and saved with the game. Add accepts only messages that have no sender and whose
 * MessageInfo flags include Persistable, and throws ArgumentException otherwise.
 * AttemptRedeliveryOfMessages empties the queue and hands each stored message to
 * EntityManager.SendMessage. Serialize and Deserialize share one layout: a version byte, a count,
 * then per message the target id, the message as an int and its MessageData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Dalrolor.Core
{
    class UndeliveredMessageQueue
    {
        private const byte CurrentVersion = 0;

        struct UndeliveredMessageInfo
        {
            public UndeliveredMessageInfo(int targetUniqueId, Message message, ref MessageData data)
            {
                TargetUniqueId = targetUniqueId;
                MessageData = data;
                Message = message;
            }
            public int TargetUniqueId;
            public Message Message;
            public MessageData MessageData;
        }
        List<UndeliveredMessageInfo> messages = new List<UndeliveredMessageInfo>();

        /// <summary>
        /// Scratch list reused across redelivery calls.
        /// </summary>
        List<UndeliveredMessageInfo> messageWorker;

        public UndeliveredMessageQueue()
        {
            messageWorker = new List<UndeliveredMessageInfo>();
        }

        public void Add(int uniqueId, Message message, ref MessageData data, object sender)
        {
            if (sender != null)
            {
                throw new ArgumentException("Can't persist a message with a sender.");
            }
            var flags = MessageInfo.GetFlagsFor(message);
            if ((flags & MessageFlags.Persistable) == MessageFlags.Persistable)
            {
                messages.Add(new UndeliveredMessageInfo(uniqueId, message, ref data));
            }
            else
            {
                throw new ArgumentException("Trying to persist a non-persistable message. Bug, or what?");
            }
        }

        public void AttemptRedeliveryOfMessages(EntityManager entityManager)
        {
            // The queue is moved into messageWorker and emptied before any send, so a message
            // queued again while SendMessage runs lands in messages, not in the list being
            // iterated, and waits for the next attempt.
            messageWorker.Clear();
            messageWorker.AddRange(messages);
            messages.Clear();
            foreach (var messageInfo in messageWorker)
            {
                // Copied to a local because a field of the foreach variable can't be passed by
                // ref.
                var data = messageInfo.MessageData;
                entityManager.SendMessage(messageInfo.TargetUniqueId, messageInfo.Message, ref data, null);
            }
        }

        public void Clear()
        {
            messages.Clear();
        }

        public void Deserialize(BinaryReader reader)
        {
            // Cleared first so a load replaces the queue instead of appending to it; the version
            // byte that follows is read and ignored.
            messages.Clear();
            reader.ReadByte();
            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var targetUniqueId = reader.ReadInt32();
                var message = (Message)reader.ReadInt32();
                var data = new MessageData();
                data.Deserialize(reader);
                messages.Add(new UndeliveredMessageInfo(targetUniqueId, message, ref data));
            }
        }

        public void Serialize(BinaryWriter writer)
        {

            writer.Write(CurrentVersion);
            writer.Write(messages.Count);
            foreach (var message in messages)
            {
                writer.Write(message.TargetUniqueId);
                writer.Write((int)message.Message);
                var data = message.MessageData;
                data.Serialize(writer);
            }
        }
    }
}
