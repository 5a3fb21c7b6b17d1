/*
 * Keeps, for each entity UniqueId, a duplicate-free list of short memory indices.
 * AddMemoryForEntity creates the list the first time an entity is seen. Entries exposes the
 * underlying dictionary directly, and Clear empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Dalrolor.Core;

namespace Dalrolor.World
{
    public class Memories
    {
        private Dictionary<int, List<short>> perEntity = new Dictionary<int, List<short>>();

        public void AddMemoryForEntity(Entity e, short memoryIndex)
        {
            List<short> memories;
            // Keyed by UniqueId, so two Entity objects with the same UniqueId share one list.
            if(!perEntity.TryGetValue(e.UniqueId, out memories))
            {
                memories = new List<short>();
                perEntity[e.UniqueId] = memories;
            }
            // Contains is a linear scan, so each add costs time proportional to that entity's
            // memory count.
            if(!memories.Contains(memoryIndex))
                memories.Add(memoryIndex);
        }

        public IEnumerable<KeyValuePair<int, List<short>>> Entries()
        {
            return perEntity;
        }

        public void Deserialize(BinaryReader reader)
        {
        }

        public void Serialize(BinaryWriter writer)
        {
        }

        public void Clear()
        {
            perEntity.Clear();
        }
    }
}
