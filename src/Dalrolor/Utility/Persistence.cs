/*
 * Helpers for length-prefixed blocks in a binary stream and for Vector2 values. A writer calls
 * LeaveIntSlot to reserve four bytes, writes the block, then calls GoBackAndWriteIntLength with
 * the returned position to fill in the block's byte count and return to the end. A reader calls
 * GetEndDataPosition to read that count and work out where the block should end, reads the block,
 * then calls VerifyDataLength to check it stopped exactly there.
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
            long returnTo = writer.BaseStream.Position;
            // The 4 excludes the slot itself: with the slot at 10 and the end at 30, the length is
            // 16.
            int length = (int)(returnTo - originalSpot - 4);
            writer.BaseStream.Position = originalSpot;
            writer.Write(length);
            writer.BaseStream.Position = returnTo;
        }

        public static long LeaveIntSlot(BinaryWriter writer)
        {
            long originalSpot = writer.BaseStream.Position;
            // Placeholder bytes that GoBackAndWriteIntLength later overwrites with the real
            // length.
            writer.Write(unchecked((int)0xBAADF00D));
            return originalSpot;
        }

        public static long GetEndDataPosition(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return reader.BaseStream.Position + length;
        }

        public static void VerifyDataLength(BinaryReader reader, long endDataPosition)
        {
            // Any mismatch, whether the block reader consumed too few or too many bytes, throws.
            if (endDataPosition != reader.BaseStream.Position)
            {
                throw new InvalidOperationException("Read " + (endDataPosition - reader.BaseStream.Position) + " more bytes than expected.");
            }
        }

        public static Vector2 ReadVector2(this BinaryReader reader)
        {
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
