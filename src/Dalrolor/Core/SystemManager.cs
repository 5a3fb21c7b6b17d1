/*
 * Keeps the list of entity systems and routes each message type to a single system. Building an
 * instance makes it the static Main, so the last one constructed is the one reached through Main.
 * AddSystem records a system's supported messages, and a later system listing the same message
 * replaces the earlier one as its handler.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Dalrolor.Core.Components;

namespace Dalrolor.Core
{
    public class SystemManager
    {
        public static SystemManager Main;

        public SystemManager()
        {
            Main = this;
            Systems = new List<EntitySystem>();
        }

        internal List<EntitySystem> Systems { get; private set; }

        private Dictionary<Message, EntitySystem> messageSystemDispatch = new Dictionary<Message, EntitySystem>();

        public List<EntitySystem> EnumerateSystems()
        {
            // The returned list is the same instance the manager holds, not a copy.
            return Systems;
        }

        public void AddSystem(EntitySystem system)
        {
            Systems.Add(system);
            if (system.SupportedMessages != null)
            {
                foreach (var message in system.SupportedMessages)
                {
                    messageSystemDispatch[message] = system;
                }
            }
        }

        internal int SendMessage(Entity target, Message message, ref MessageData data, object sender) 
        {
            int result = 0;
            EntitySystem system;
            // A message with no registered system reaches no system and yields 0.
            if (messageSystemDispatch.TryGetValue(message, out system))
            {
                result = system.SendMessage(target, message, ref data, sender);
            }
            return result;
        }
    }
}
