/*
 * Helpers for length-prefixed sections in binary streams, plus Vector2 read and write. A writer
 * first reserves a 4-byte slot with LeaveIntSlot, then writes the section, then calls
 * GoBackAndWriteIntLength to fill in the section's byte count. A reader gets the end position with
 * GetEndDataPosition, reads the section, and calls VerifyDataLength, which throws if the position
 * does not land exactly at the end.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

namespace Dalrolor.Utility
{
    public static class Persistence
    {
        public static void GoBackAndWriteIntLength(BinaryWriter writer, long originalSpot)
        {
            long endSpot = writer.BaseStream.Position;
            // The 4 bytes of the slot itself are not counted. Example: slot at 10 and end at 30
            // gives a length of 16.
            int length = (int)(endSpot - originalSpot - 4);
            writer.BaseStream.Position = originalSpot;
            writer.Write(length);
            writer.BaseStream.Position = endSpot;
        }

        /// <summary>
        /// Placeholder written into the reserved slot until GoBackAndWriteIntLength overwrites it.
        /// </summary>
        const int TheMagicNumber = unchecked((int)0xBAADF00D);
        public static long LeaveIntSlot(BinaryWriter writer)
        {
            long dataPosition = writer.BaseStream.Position;
            writer.Write(TheMagicNumber);
            return dataPosition;
        }

        public static long GetEndDataPosition(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            // The length counts from just after the Int32 that was read, matching how
            // GoBackAndWriteIntLength measured it.
            long endDataPosition = reader.BaseStream.Position + length;
            return endDataPosition;
        }

        public static void VerifyDataLength(BinaryReader reader, long endDataPosition)
        {
            // Reading either too few or too many bytes throws InvalidOperationException.
            if (endDataPosition != reader.BaseStream.Position)
                throw new InvalidOperationException("Read " + (endDataPosition - reader.BaseStream.Position) + " more bytes than expected.");
        }

        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            // X is read before Y, the same order WriteVector2 uses.
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector2(x, y);
        }

        public static void WriteVector2(this BinaryWriter writer, Vector2 value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
        }
    }
}
