/*
 * Stores a width by height grid of struct values in one row-major array and tracks whether SetAt
 * has changed it since the dirty flag was last cleared.
 */
using System;
using System.Linq;

namespace Dalrolor.Map
{
    /// <summary>
    /// Simple class to hold tile data.
    /// </summary>
    public class TileMap<T> : ITileMap<T> where T : struct
    {
        int width, height;
        T[] rawData;
        bool dirty = false;

        public TileMap(int width, int height, T[] data)
        {
            this.width = width;
            this.height = height;
            // Keeps the caller's array itself, so later changes to that array show through here.
            rawData = data;
            System.Diagnostics.Debug.Assert(data.Length == width * height);
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public T[] GetRawData()
        {
            // Writes through the returned array do not set the dirty flag.
            return rawData;
        }

        public T GetAt(int x, int y)
        {
            // Row-major index: with width 10, (3, 2) is element 23; no bounds check is made.
            return rawData[y * width + x];
        }

        public T GetAtBounded(int x, int y)
        {
            // Clamps into the grid, e.g. (-5, 99) on a 10 by 8 map reads (0, 7).
            x = Math.Max(0, Math.Min(x, width - 1));
            y = Math.Max(0, Math.Min(y, height - 1));
            return rawData[y * width + x];
        }

        public void SetAt(int x, int y, T value)
        {
            rawData[y * width + x] = value;
            dirty = true;
        }

        public bool IsDirty
        {
            get
            {
                return dirty;
            }
            set
            {
                dirty = value;
            }
        }
    }
}
