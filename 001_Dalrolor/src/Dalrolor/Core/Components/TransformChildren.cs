/*
 * Tracks the unique ids of child entities attached to an entity, using the same layout and
 * template rules as the inventory list. It saves a 16-bit count and then Int32 ids, clears the
 * list on reset or template apply, and reports a difference from a template whenever it holds any
 * id. AddItem sets the child's OwnerUniqueId to this entity's unique id before recording the
 * child.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalrolor.Core.Components
{
    public class TransformChildren : Component
    {
        private List<int> ContainedUniqueIds;

        public TransformChildren() : base(ComponentId.TransformChildren)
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

        public void AddItem(Entity e)
        {
            e.OwnerUniqueId = EntityManager.Main.GetEntityByLiveId(EntityLiveId).UniqueId;
            ContainedUniqueIds.Add(e.UniqueId);
        }

        public override void Deserialize(BinaryReader reader)
        {
            int containedItemCount = reader.ReadInt16();
            // Capacity only ever grows here, so a reused list keeps any larger buffer from an
            // earlier load.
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
