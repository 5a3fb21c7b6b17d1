/*
 * Copies bytes between streams through a caller-supplied buffer, stopping at the end of input or
 * after maxLength bytes.
 */
using System;
using System.IO;

namespace Dalrolor.Utility
{
    public static class Streams
    {
        // worker.length must be larger that 0
        public static void CopyFromTo(byte[] bufferWorker, Stream fromStream, Stream toStream, int maxLength = int.MaxValue)
        {
            int maxToCopy = maxLength;
            int actuallyRead = fromStream.Read(bufferWorker, 0, Math.Min(bufferWorker.Length, maxToCopy));
            // With a 4096-byte buffer and maxLength 10000, the reads are 4096, 4096 and 1808, and
            // then a zero-length read ends the loop.
            while (actuallyRead > 0 && maxToCopy > 0)
            {
                maxToCopy -= actuallyRead;
                toStream.Write(bufferWorker, 0, actuallyRead);

                actuallyRead = fromStream.Read(bufferWorker, 0, Math.Min(bufferWorker.Length, maxToCopy));
            }
        }
    }
}
