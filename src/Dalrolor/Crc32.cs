/*
 * Computes CRC-32 checksums with the common reflected polynomial 0xEDB88320, using a 256-entry
 * lookup table built once in the static constructor.
 */
using Microsoft.Xna.Framework;

namespace Dalrolor
{
    public class Crc32
    {
        public const uint DefaultPolynomial = 0xedb88320;
        public const uint DefaultSeed = 0xffffffff;
        static uint[] defaultTable;

        static Crc32()
        {
            defaultTable = new uint[256];
            for (int i = 0; i < defaultTable.Length; i++)
            {
                uint value = (uint)i;
                for (int k = 0; k < 8; k++)
                {
                    if ((value & 1) == 1)
                        value = ((value >> 1) ^ DefaultPolynomial);
                    else
                        value >>= 1;
                }
                defaultTable[i] = value;
            }
        }

        public static uint Compute(byte[] buffer)
        {
            // The hash starts at all ones and its final complement gives the standard CRC-32
            // result.
            return ~CalculateHash(buffer, 0, buffer.Length);
        }

        static uint CalculateHash(byte[] buffer, int start, int end)
        {
            uint hash = DefaultSeed;
            for (int i = start; i < end; i++)
                hash = (hash >> 8) ^ defaultTable[buffer[i] ^ hash & 0xff];
            return hash;
        }

        public static uint CalculateHashASCII(string theString)
        {
            uint hash = DefaultSeed;
            foreach (char c in theString)
                hash = (hash >> 8) ^ defaultTable[((byte)(c & 0xff)) ^ hash & 0xff];
            return ~hash;
        }

        /// <summary>
        /// Most significant byte first, e.g. 0x12345678 gives 12 34 56 78.
        /// </summary>
        byte[] UInt32ToBigEndianBytes(uint x)
        {
            return new byte[]
            {
                (byte)((x >> 24) & 0xff),
                (byte)((x >> 16) & 0xff),
                (byte)((x >> 8) & 0xff),
                (byte)(x & 0xff)
            };
        }
    }
}
