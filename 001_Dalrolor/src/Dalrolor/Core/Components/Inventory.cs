/*
 * Keeps an ordered list of the unique ids of entities held by the owning entity, and saves it as a
 * 16-bit count followed by one Int32 per id. Adding an item first stamps the item with the
 * holder's unique id and then records the item's id; removal drops only the first matching id. A
 * template never carries contents, so any nonempty list counts as different from it, and applying
 * a template empties the list.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class Inventory : Component
    {
        private List<int> ContainedUniqueIds;

        public Inventory() : base(ComponentId.Inventory)
        {
            ContainedUniqueIds = new List<int>();
        }
        public override void Init()
        {
        }
        public override void Reset()
        {
            ContainedUniqueIds.Clear();
        }
        public List<int> GetContainedItemUniqueIds()
        {
            return ContainedUniqueIds;
        }
        public void AddItemAndAssignOwner(Entity e)
        {
            // The holder entity is found through this component's live id, and its unique id
            // becomes the item's owner.
            e.SetOwnerUniqueId(EntityManager.Main.GetEntityByLiveId(EntityLiveId).UniqueId);
            ContainedUniqueIds.Add(e.UniqueId);
        }
        public void RemoveItem(Entity e)
        {
            ContainedUniqueIds.Remove(e.UniqueId);
        }
        public override void Deserialize(BinaryReader reader)
        {
            // The count is a 16-bit value, matching the short cast in Serialize.
            int containedItemCount = reader.ReadInt16();
            if (ContainedUniqueIds.Capacity < containedItemCount) ContainedUniqueIds.Capacity = containedItemCount;
            ContainedUniqueIds.Clear();

            for (int i = 0; i < containedItemCount; i++)
            {
                ContainedUniqueIds.Add(reader.ReadInt32());
            }
        }
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write((short)ContainedUniqueIds.Count);
            foreach (int containedId in ContainedUniqueIds)
            {
                writer.Write(containedId);
            }
        }
        public override bool IsDifferent(Entity entity, Component template)
        {
            return ContainedUniqueIds.Count != 0;
        }
        public override void ApplyFromTemplate(Component template)
        {
            ContainedUniqueIds.Clear();
        }
    }
}
