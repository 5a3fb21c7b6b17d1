using Dalrolor.Core.Components;

namespace Dalrolor.Core
{
    /// <summary>
    /// Base of every system. Slots 0 to partitionIndex - 1 of slotToLiveId hold, in the order they
    /// came, the live ids of the entities that have all of the system's component types.
    /// </summary>
    public class EntitySystem
    {
        private readonly int componentMask;
        private readonly int[] liveIdToSlot = new int[EntityManager.MaxEntities];

        protected int partitionIndex;
        protected int[] slotToLiveId = new int[EntityManager.MaxEntities];

        public EntitySystem(int[] typeIds)
            : this(typeIds, null)
        {
        }

        public EntitySystem(int[] typeIds, Message[] supportedMessages)
        {
            foreach (int typeId in typeIds)
            {
                componentMask |= ComponentTypeIds.GetBit(typeId);
            }
            for (int i = 0; i < liveIdToSlot.Length; i++)
            {
                liveIdToSlot[i] = -1;
            }
            SupportedMessages = supportedMessages;
        }

        /// <summary>
        /// The messages SystemManager routes to this system.
        /// </summary>
        public Message[] SupportedMessages { get; private set; }

        public void ProcessEntities()
        {
            OnProcessEntities();
        }

        internal int SendMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            return OnHandleMessage(target, message, ref data, sender);
        }

        /// <summary>
        /// Called by the EntityManager whenever the entity's components change or it is freed. An
        /// entity that starts to match is appended and then announced; one that stops matching is
        /// announced while still in its slot and then taken out.
        /// </summary>
        internal void UpdateEntity(Entity entity, bool isAlive)
        {
            int liveId = entity.LiveId;
            bool matches = isAlive && componentMask != 0 && (entity.ComponentMask & componentMask) == componentMask;
            if (matches && liveIdToSlot[liveId] == -1)
            {
                liveIdToSlot[liveId] = partitionIndex;
                slotToLiveId[partitionIndex] = liveId;
                partitionIndex++;
                OnEntityAdded(entity, liveId);
            }
            else if (!matches && liveIdToSlot[liveId] != -1)
            {
                OnEntityRemoved(entity, liveId);
                int slot = liveIdToSlot[liveId];
                if (slot == -1)
                    return;
                partitionIndex--;
                for (int i = slot; i < partitionIndex; i++)
                {
                    slotToLiveId[i] = slotToLiveId[i + 1];
                    liveIdToSlot[slotToLiveId[i]] = i;
                }
                liveIdToSlot[liveId] = -1;
            }
        }

        protected virtual void OnProcessEntities()
        {
        }

        protected virtual void OnEntityAdded(Entity entity, int liveId)
        {
        }

        protected virtual void OnEntityRemoved(Entity entity, int liveId)
        {
        }

        protected virtual int OnHandleMessage(Entity target, Message message, ref MessageData data, object sender)
        {
            return 0;
        }
    }
}
