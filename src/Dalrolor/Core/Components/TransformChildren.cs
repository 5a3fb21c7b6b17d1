/*
 * Keeps an ordered list of child entity unique ids for one entity, stored as an Int16 count
 * followed by Int32 ids. AddItem resolves this component's entity through EntityManager.Main by
 * live id, so the component must belong to a live entity first. Reset and template application
 * empty the list, so IsDifferent reports a difference only when children exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Dalrolor.Core.Components
{
    /// <summary>
    /// Stores the unique ids of child entities, following the same layout and save rules as
    /// Inventory.
    /// </summary>
    public class TransformChildren : Component
    {
        private List<int> ContainedUniqueIds;

        public TransformChildren()
            : base(ComponentTypeIds.TransformChildren)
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

        /// <summary>
        /// Returns the list itself, so changes made by callers alter what Serialize writes.
        /// </summary>
        public List<int> GetContainedItemUniqueIds()
        {
            return ContainedUniqueIds;
        }

        /// <summary>
        /// The child's owner id is set to this entity's unique id.
        /// </summary>
        public void AddItem(Entity e)
        {
            e.OwnerUniqueId = EntityManager.Main.GetEntityByLiveId(this.EntityLiveId).UniqueId;
            // Duplicates are not checked, so adding a child twice stores its id twice.
            ContainedUniqueIds.Add(e.UniqueId);
        }

        public override void Deserialize(BinaryReader reader)
        {
            int count = reader.ReadInt16();
            // Sizing capacity first avoids repeated growth; a negative count skips this and the
            // loop never runs.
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
