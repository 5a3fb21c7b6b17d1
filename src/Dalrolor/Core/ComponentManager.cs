/*
 * Pools the components of one type in parallel lists, with a stack of free slots, and hands them
 * out to entities by lookup id. Allocation reuses a freed slot before growing the lists, and calls
 * Init only after the component knows its lookup id and its entity's live id.
 */
using System.Collections.Generic;

namespace Dalrolor.Core
{
    /// <summary>
    /// Keeps every component of one type. A component's lookup id is its index here; freed
    /// components are reset and handed out again.
    /// </summary>
    class ComponentManager<T> : IComponentMapper<T>, ComponentManagerBase where T : Component, new()
    {
        private readonly int componentTypeId;
        private readonly List<T> components = new List<T>();
        /// <summary>
        /// Parallel to components and always the same length; false marks a freed slot, which
        /// EnumerateComponents skips.
        /// </summary>
        private readonly List<bool> inUse = new List<bool>();
        /// <summary>
        /// The last id freed is reused first: free ids 1 then 4, and the next allocation gets 4.
        /// </summary>
        private readonly Stack<short> freeLookupIds = new Stack<short>();

        public ComponentManager(int componentTypeId)
        {
            this.componentTypeId = componentTypeId;
        }

        public T GetComponentFor(Entity e)
        {
            if (e == null)
                return null;
            int lookupId = e.GetComponentLookupId(componentTypeId);
            // A negative lookup id means the entity has no component of this type.
            return lookupId < 0 ? null : components[lookupId];
        }

        public IEnumerable<T> EnumerateComponents()
        {
            for (int i = 0; i < components.Count; i++)
            {
                if (inUse[i])
                    yield return components[i];
            }
        }

        public void FreeAtComponentLookupId(int componentLookupId)
        {
            components[componentLookupId].Reset();
            inUse[componentLookupId] = false;
            freeLookupIds.Push((short)componentLookupId);
        }

        public Component GetComponentAt(int componentLookupId)
        {
            // There is no inUse check here, so a freed slot still returns its reset component.
            return components[componentLookupId];
        }

        public Component AllocateComponentForEntity(Entity e)
        {
            short lookupId;
            if (freeLookupIds.Count > 0)
            {
                lookupId = freeLookupIds.Pop();
            }
            else
            {
                // With no free slot, the new id is the current count: 3 components give id 3.
                lookupId = (short)components.Count;
                components.Add(new T());
                inUse.Add(false);
            }
            T component = components[lookupId];
            inUse[lookupId] = true;
            component.SetComponentLookupId(lookupId);
            component.SetEntityLiveId(e.LiveId);
            component.Init();
            return component;
        }
    }
}
