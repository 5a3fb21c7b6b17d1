/*
 * Stores a width-by-height grid of value-type tiles in one row-major array, indexed as y * width +
 * x, and marks itself dirty whenever SetAt changes a cell.
 */
using System;
namespace Dalrolor.Map
{
    public class TileMap<T> : ITileMap<T> where T : struct
    {
        private int width;
        private int height;
        private T[] rawData;
        private bool dirty;
        public TileMap(int width, int height, T[] data)
        {
            this.width = width;
            this.height = height;
            rawData = data;
        }
        public int Width
        {
            get { return width; }
        }
        public int Height
        {
            get { return height; }
        }
        /// <summary>
        /// Returns the same array passed to the constructor; writes made through it do not set the
        /// dirty flag.
        /// </summary>
        public T[] GetRawData()
        {
            return rawData;
        }
        public T GetAt(int x, int y)
        {
            // No bounds check here: with width 10, (3, 2) reads index 23.
            return rawData[y * width + x];
        }
        public T GetAtBounded(int x, int y)
        {
            // Clamps each coordinate into the grid, so x = -5 becomes 0 and x = 12 with width 10
            // becomes 9; edge tiles repeat outward.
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
            get { return dirty; }
            set { this.dirty = value; }
        }
    }
}
