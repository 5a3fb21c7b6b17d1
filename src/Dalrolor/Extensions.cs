/*
 * Provides small vector and point helpers, binary serialization for rectangle lists, and an
 * integer id derived from a string hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Dalrolor
{
	public static class Extensions
	{
		public static Vector2 XY (this Vector3 v3)
		{
			return new Vector2 (v3.X, v3.Y);
		}

		public static Point Add (this Point pThis, Point p)
		{
			return new Point (pThis.X + p.X, pThis.Y + p.Y);
		}
		
		public static Vector2 XY (this Vector4 v4)
		{
			return new Vector2 (v4.X, v4.Y);
		}
		
		public static Vector2 ZW (this Vector4 v4)
		{
			return new Vector2 (v4.Z, v4.W);
		}
		
		/// <summary>
		/// The layout is an Int32 count followed by four Int32 values per rectangle, so two
		/// rectangles take 4 + 2 × 16 = 36 bytes.
		/// </summary>
		public static void Serialize (this List<Rectangle> rectList, System.IO.BinaryWriter writer)
		{
			writer.Write (rectList.Count);
			
			for (int i = 0;i < rectList.Count;i++) {	
				writer.Write (rectList[i].X);
				writer.Write (rectList[i].Y);
				writer.Write (rectList[i].Width);
				writer.Write (rectList[i].Height);
			}
		}
		
		/// <summary>
		/// Appends to the existing list without clearing it, reading the count first and then X, Y,
		/// Width and Height in the order Serialize writes them.
		/// </summary>
		public static void Deserialize (this List<Rectangle> rectList, System.IO.BinaryReader reader)
		{
			int count = reader.ReadInt32 ();
			
			for (int i = 0;i < count;i++) {
				int x = reader.ReadInt32 ();
				int y = reader.ReadInt32 ();
				int width = reader.ReadInt32 ();
				int height = reader.ReadInt32 ();
			
				rectList.Add (new Rectangle (x, y, width, height));
			}
		}


		public static int DalrolorId (this string text)
		{
			uint crc = Crc32.CalculateHashASCII (text);
			// OR-ing with int.MinValue sets the sign bit, so every id is negative; for example, a
			// hash of 5 becomes -2147483643.
			return (int)crc | int.MinValue; // set the sign bit
		}
		
		
	}
}
