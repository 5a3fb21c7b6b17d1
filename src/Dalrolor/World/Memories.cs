/*
 * Records, per entity unique id, a list of distinct short memory indices, creating the list on
 * first use and ignoring repeats. Entries returns the dictionary object itself, so callers see
 * later additions. The serialization methods write and read nothing, and Deserialize only asserts
 * that the store is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dalrolor.Core;

namespace Dalrolor.World
{
    public class Memories
    {
        Dictionary<int, List<short>> perEntity = new Dictionary<int, List<short>>();

        public void AddMemoryForEntity(Entity e, short memoryIndex)
        {
            List<short> list;
            if (!perEntity.TryGetValue(e.UniqueId, out list))
            {
                list = new List<short>();
                perEntity[e.UniqueId] = list;
            }

            if (!list.Contains(memoryIndex)) list.Add(memoryIndex);
        }

        public IEnumerable<KeyValuePair<int, List<short>>> Entries()
        {
            return perEntity;
        }

        public void Deserialize(System.IO.BinaryReader reader)
        {
            Debug.Assert(perEntity.Count == 0);
        }

        public void Serialize(System.IO.BinaryWriter writer)
        {
        }

        public void Clear()
        {
            perEntity.Clear();
        }
    }
}
