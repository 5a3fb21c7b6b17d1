/*
 * Holds messages that could not reach their target entity, keyed by the target's unique id, so
 * they can be sent again later and carried across saves. Add accepts only persistable messages
 * with no sender, AttemptRedeliveryOfMessages hands each queued message back to the EntityManager,
 * and Serialize and Deserialize write and rebuild the queue as a versioned binary list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Dalrolor.Core.Components;
using System.Diagnostics;

namespace Dalrolor.Core
{
    internal class UndeliveredMessageQueue
    {
        private const byte CurrentVersion = 0;

        struct UndeliveredMessageInfo
        {
            public int TargetUniqueId;
            public MessageData MessageData;
            public Message Message;

            public UndeliveredMessageInfo(int targetUniqueId, Message message, ref MessageData data)
            {
                TargetUniqueId = targetUniqueId;
                MessageData = data;
                Message = message;
            }
        }

        List<UndeliveredMessageInfo> messages = new List<UndeliveredMessageInfo>();
        List<UndeliveredMessageInfo> messageWorker = new List<UndeliveredMessageInfo>();

        public UndeliveredMessageQueue() { }

        public void Add(int uniqueId, Message message, ref MessageData data, object sender)
        {
            Debug.WriteLine("Queued a message");
            // Serialize writes no sender, so any non-null sender is rejected here, as is any
            // message whose flags lack Persistable.
            if (sender != null) throw new ArgumentException("Can't persist a message with a sender.");
            MessageFlags flags = MessageInfo.GetFlagsFor(message);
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
            messageWorker.Clear();
            // Copy over because the activity of redelivery may add to our list.
            messageWorker.AddRange(messages);
            // Clearing before sending means anything queued again during this pass waits for the
            // next call, so each message is tried at most once per call.
            messages.Clear();
            foreach (UndeliveredMessageInfo messageInfo in messageWorker)
            {
                Debug.WriteLine("Attempting redelivery");
                // Copied to a local because a foreach iteration variable is read-only and its
                // fields cannot be passed by ref.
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
            messages.Clear();
            byte version = reader.ReadByte();
            // Layout matches Serialize: version byte, Int32 count, then for each message the
            // target id, the message as an Int32, and its MessageData; existing entries are
            // dropped first.
            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int targetUniqueId = reader.ReadInt32();
                Message message = (Message)reader.ReadInt32();
                MessageData messageData = new MessageData();
                messageData.Deserialize(reader);
                messages.Add(new UndeliveredMessageInfo(targetUniqueId, message, ref messageData));
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(messages.Count);
            foreach (UndeliveredMessageInfo info in messages)
            {
                writer.Write(info.TargetUniqueId);
                // The message is saved by its integer value, so that numbering must stay stable
                // for older saves to load.
                writer.Write((int)info.Message);
                MessageData mData = info.MessageData;
                mData.Serialize(writer);
            }
        }
    }
}
