// Use this for things like AABB.TriangleOwner (each AABB can be owned by multiple triangles,
// so storing owner indexes is simply impracticable).

using System.Collections.Generic;

namespace Dalrolor.Core
{
    /// <summary>
    /// Every client keeps a contiguous slice of one shared int array, and the slices are kept in
    /// client order. Both arrays have fixed sizes, 3000 clients and 2000 ints, and nothing makes
    /// them larger.
    /// </summary>
    public class IntRangePool
    {
        struct ClientInfo
        {
            public int Start;
            public int End; // Next free index
            public int Capacity; // Max free index
        }

        private ClientInfo[] clientRanges = new ClientInfo[3000];
        private int numClients;

        int[] masterList = new int[2000];
        int nextFree;

        /// <summary>
        /// Reserves defaultSize slots at the end of the used region and returns the client's index,
        /// in allocation order. Capacity is an absolute end index, not a count.
        /// </summary>
        public int AllocateClientIndex(int defaultSize)
        {
            var client = new ClientInfo();
            client.Start = nextFree;
            client.End = nextFree;
            nextFree += defaultSize;
            client.Capacity = nextFree;
            clientRanges[numClients] = client;
            
            numClients++;

            return numClients - 1;
        }

        /// <summary>
        /// The list must be empty when passed in, because values are appended to it.
        /// </summary>
        public void CopyIntsIntoListForClient(int clientIndex, List<int> worker)
        {
            System.Diagnostics.Debug.Assert(worker.Count == 0);

            int begin = clientRanges[clientIndex].Start;
            int end = clientRanges[clientIndex].End;
            for (int i = begin; i < end; i++)
            {
                worker.Add(masterList[i]);
            }
        }

        /// <summary>
        /// Shifts every later client's slice up by expandBy, copying from the top down so no values
        /// are overwritten before they are moved.
        /// </summary>
        private void MoveDataDown(int expandBy, int afterThisClientIndex)
        {
            // Data in the list starts from 0...nextFree-1
            int start = 0;
            int end = 0;

            if (afterThisClientIndex + 1 < numClients) // If there are clients after the one being edited...
            {
                start = clientRanges[afterThisClientIndex + 1].Start;
                end = clientRanges[numClients - 1].End;

                // Move data down!
                for (int i = end - 1; i >= start; i--)
                {
                    masterList[i + expandBy] = masterList[i];
                }
            }
        }

        public void AddIntForClient(int clientIndex, List<int> values)
        {
            int start = clientRanges[clientIndex].Start;
            int end = clientRanges[clientIndex].End;
            int capacity = clientRanges[clientIndex].Capacity;
            // End and Capacity are both absolute indices, so the slice grows when the new End
            // would pass Capacity. For example, Start 10, End 12, Capacity 15 and 4 new values
            // gives 16, so the slice grows by 1.
            if (end + values.Count > capacity)
            {
                int increaseClientRangeBy
                    = end + values.Count - capacity;

                MoveDataDown(increaseClientRangeBy, clientIndex);
                
                // Fix up start and end idxs
                for (int i = clientIndex + 1; i < numClients; i++)
                {
                    clientRanges[i].Start += increaseClientRangeBy;
                    clientRanges[i].End += increaseClientRangeBy;
                    clientRanges[i].Capacity += increaseClientRangeBy;
                }

                clientRanges[clientIndex].Capacity += increaseClientRangeBy;
                nextFree += increaseClientRangeBy;
            }

            // Write the new range with the new value
            int pos = end;
            foreach (var value in values)
            {
                masterList[pos] = value;
                pos++;
            }
            clientRanges[clientIndex].End += values.Count;

        }

        /// <summary>
        /// Removes only the first match and shifts the rest of the slice down by one. Capacity is
        /// not reduced.
        /// </summary>
        public void RemoveIntForClient(int clientIndex, int value)
        {
            int begin = clientRanges[clientIndex].Start;
            int end = clientRanges[clientIndex].End;
            bool foundValue = false;
            for (int i = begin; i < end; i++)
            {
                if (foundValue)
                {
                    masterList[i - 1] = masterList[i];
                }

                if (!foundValue && masterList[i] == value)
                {
                    //Found the value, decrease end by one
                    clientRanges[clientIndex].End--;
                    foundValue = true;
                }
            }

            System.Diagnostics.Debug.Assert(foundValue, "Didn't find " + value + " in the list!");
        }
    }
}
