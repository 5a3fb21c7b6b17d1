/*
 * Copies from one stream to another through a buffer the caller supplies. It stops at the end of
 * input or once maxLength bytes have gone across, and it copies short reads as they arrive.
 */
using System.IO;

namespace Dalrolor.Utility
{
    public static class Streams
    {
        public static void CopyFromTo(byte[] bufferWorker, Stream fromStream, Stream toStream, int maxLength = int.MaxValue)
        {
            int remainingLength = maxLength;
            var count = fromStream.Read(bufferWorker, 0, System.Math.Min(bufferWorker.Length, remainingLength));
            while (count > 0 && remainingLength > 0)
            {
                remainingLength -= count;
                toStream.Write(bufferWorker, 0, count);
                count = fromStream.Read(bufferWorker, 0, System.Math.Min(bufferWorker.Length, remainingLength));
            }
        }
    }
}
