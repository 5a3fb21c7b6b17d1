/*
 * Packs many clients' integer lists into one shared fixed-size array. Each client owns a
 * contiguous range laid out in allocation order. Values occupy Start to End, and spare room runs
 * from End up to Capacity, which is where the next client's range begins. When an add would pass
 * Capacity, AddIntForClient shifts every later client's data to higher indices by the overflow and
 * moves their bounds to match. Removal compacts only within the client's own range and keeps its
 * Capacity.
 */
using System.Collections.Generic;

namespace Dalrolor.Core
{
    /// <summary>
    /// This is easy to misuse.
    /// </summary>
    public class IntRangePool
    {
        /// <summary>
        /// Half-open range bookkeeping for one client. Capacity is an absolute index into
        /// masterList, not a size.
        /// </summary>
        private struct ClientInfo
        {
            public int Start;
            public int End;
            public int Capacity; // initial value is set to end of range = start + initialEndOffset
        }

        /// <summary>
        /// Indexed by the value AllocateClientIndex returns. Entries from index numClients upward
        /// are unused.
        /// </summary>
        private ClientInfo[] clientRanges = new ClientInfo[3000];
        private int numClients;
        /// <summary>
        /// Index just past the last client's reserved range. A newly allocated client starts here.
        /// </summary>
        private int nextFree;
        private int[] masterList = new int[2000];


        /// <summary>
        /// Get the next free space in a master list.
        /// </summary>
        public int AllocateClientIndex(int defaultSize)
        {
            // Example: starting from empty, AllocateClientIndex(4) gives Start=End=0, Capacity=4
            // and returns 0. Then AllocateClientIndex(3) gives Start=End=4, Capacity=7 and returns
            // 1.
            ClientInfo info = default(ClientInfo);
            info.Start = nextFree;
            info.End = nextFree;

            nextFree += defaultSize;
            info.Capacity = nextFree;

            clientRanges[numClients] = info;
            numClients++;
            return numClients - 1;
        }
        
        public void CopyIntsIntoListForClient(int clientIndex, List<int> worker)
        {
            // Appends to worker without clearing it first.
            int begin = clientRanges[clientIndex].Start;
            int end = clientRanges[clientIndex].End;
            for (int i = begin; i < end; ++i)
            {
                worker.Add(masterList[i]);
            }
        }

        /// <summary>
        /// Shifts the stored values of every client after afterThisClientIndex to higher indices by
        /// expandBy. It copies from the top down so that overlapping source slots are read before
        /// they are overwritten. When there is no later client, nothing moves.
        /// </summary>
        private void MoveDataDown(int expandBy, int afterThisClientIndex)
        {
            int begin = 0;
            int end = 0;
            if (afterThisClientIndex + 1 < numClients)
            {
                begin = clientRanges[afterThisClientIndex + 1].Start;
                end = clientRanges[numClients - 1].End;

                for (int i = end - 1; i >= begin; --i)
                {
                    masterList[i + expandBy] = masterList[i];
                }
            }
        }

        public void AddIntForClient(int clientIndex, List<int> values)
        {
            int begin = clientRanges[clientIndex].Start;
            int end = clientRanges[clientIndex].End;
            int capacity = clientRanges[clientIndex].Capacity;

            // Example: client 0 has Start 0, End 3 and Capacity 4, and 3 values are added. 3+3-4
            // gives expandBy 2. Later clients shift up by 2, Capacity becomes 6, the values go to
            // slots 3 to 5, and End becomes 6.
            if (end + values.Count > capacity)
            {
                int expandBy = end + values.Count - capacity;
                MoveDataDown(expandBy, clientIndex);

                // After the data moves, the Start, End and Capacity of later clients must move by the
                // same amount, or they would point at stale slots.
                for (int i = clientIndex + 1; i < numClients; ++i)
                {
                    clientRanges[i].Start = clientRanges[i].Start + expandBy;
                    clientRanges[i].End = clientRanges[i].End + expandBy;
                    clientRanges[i].Capacity = clientRanges[i].Capacity + expandBy;
                }

                clientRanges[clientIndex].Capacity = clientRanges[clientIndex].Capacity + expandBy;
                nextFree = nextFree + expandBy;
            }

            int write_index = end;
            foreach (int value in values)
            {
                masterList[write_index] = value;
                ++write_index;
            }
            clientRanges[clientIndex].End = clientRanges[clientIndex].End + values.Count;
        }

        /// <summary>
        /// Removes only the first slot equal to value. Each later slot in the range is copied one
        /// index lower, and End drops by one; if no slot matches, nothing changes. Capacity stays
        /// the same, so the freed slot becomes spare room for this client.
        /// </summary>
        public void RemoveIntForClient(int clientIndex, int value)
        {
            int begin = clientRanges[clientIndex].Start;
            int end = clientRanges[clientIndex].End;
            bool squishDown = false;
            for (int i = begin; i < end; ++i)
            {
                // Start squishing everything down by one once it is found.
                if (squishDown)
                {
                    masterList[i - 1] = masterList[i];
                }

                if (!squishDown && masterList[i] == value)
                {
                    clientRanges[clientIndex].End = clientRanges[clientIndex].End - 1;
                    squishDown = true;
                }
            }
        }
    }
}
