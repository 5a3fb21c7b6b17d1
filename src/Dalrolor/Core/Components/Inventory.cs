/*
 * Component listing the unique ids of the entities it contains. Adding an item sets that item's
 * owner to the unique id of the entity this component belongs to, found through EntityManager by
 * EntityLiveId, and appends the item's id. Serialization is an Int16 count followed by Int32 ids,
 * with no version byte. A non-empty list counts as differing from the template, and applying a
 * template empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrolor.Core.Components
{
    public class Inventory : Component
    {
        private List<int> ContainedUniqueIds;

        public Inventory()
            : base(ComponentTypeIds.Inventory)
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
            // Resolves the owning entity from this component's live id so the item stores that
            // entity's persistent UniqueId.
            e.SetOwnerUniqueId(EntityManager.Main.GetEntityByLiveId(this.EntityLiveId).UniqueId);
            // No duplicate check, so adding the same entity twice lists its id twice.
            ContainedUniqueIds.Add(e.UniqueId);
        }

        public void RemoveItem(Entity e)
        {
            // Removes only the first occurrence and leaves the item's owner id unchanged.
            ContainedUniqueIds.Remove(e.UniqueId);
        }

        public override void Deserialize(BinaryReader reader)
        {
            // With no version byte, this layout must match Serialize exactly.
            int count = reader.ReadInt16();
            if (ContainedUniqueIds.Capacity < count)
                ContainedUniqueIds.Capacity = count;
            ContainedUniqueIds.Clear();
            for (int i = 0; i < count; ++i)
            {
                int uniqueid = reader.ReadInt32();
                ContainedUniqueIds.Add(uniqueid);
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write((short)ContainedUniqueIds.Count);
            foreach (int id in ContainedUniqueIds)
            {
                writer.Write(id);
            }
        }

        public override bool IsDifferent(Entity entity, Component template)
        {
            return ContainedUniqueIds.Any();
        }

        public override void ApplyFromTemplate(Component template)
        {
            ContainedUniqueIds.Clear();
        }
    }
}
