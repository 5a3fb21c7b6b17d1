using Dalrolor.Core.Components;

namespace Dalrolor.Core {
    public enum EntityEnumeration {
        /// <summary>
        /// Shallow covers the entity only; Deep also covers entities below it.
        /// </summary>
        Shallow = 0,
        Deep = 1
    }

    public enum EntityFreeOptions {
        Shallow = 0,
        Deep = 1
    }

    /// <summary>
    /// A live entity: its ids, its owner and the lookup ids of its components in the managers of
    /// the EntityManager that allocated it.
    /// </summary>
    public class Entity {
        public const byte CurrentVersion = 1;

        private readonly EntityManager manager;
        private readonly short[] componentLookupIds = new short[ComponentTypeIds.MaxComponentTypes];

        internal Entity(EntityManager manager, short liveId) {
            this.manager = manager;
            LiveId = liveId;
            for (int i = 0; i < componentLookupIds.Length; i++) {
                componentLookupIds[i] = -1;
            }
        }

        public short LiveId { get; private set; }
        public int UniqueId { get; internal set; }
        public int OwnerUniqueId { get; set; }
        internal EntityTemplate Template { get; set; }

        /// <summary>
        /// One bit per component type the entity has (ComponentTypeIds.GetBit).
        /// </summary>
        internal int ComponentMask { get; set; }

        public void SetOwnerUniqueId(int ownerUniqueId) {
            OwnerUniqueId = ownerUniqueId;
        }

        internal short GetComponentLookupId(int componentTypeId) {
            return componentLookupIds[componentTypeId];
        }

        internal void SetComponentLookupId(int componentTypeId, short componentLookupId) {
            componentLookupIds[componentTypeId] = componentLookupId;
        }

        /// <summary>
        /// Null when the entity has no component of that type.
        /// </summary>
        public Component GetComponent(int componentTypeId) {
            return manager.GetComponent(this, componentTypeId);
        }

        /// <summary>
        /// Sends the message, with data as its Int32, to the system that handles it.
        /// </summary>
        public int SendMessage(Message message, int data, object sender) {
            MessageData messageData = new MessageData();
            messageData.Int32 = data;
            return SystemManager.Main.SendMessage(this, message, ref messageData, sender);
        }
    }
}
