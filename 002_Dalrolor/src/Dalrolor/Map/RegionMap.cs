/*
 * Summarizes a byte tile map chunk by chunk. For each ChunkSize-square chunk it stores a 64-bit
 * mask with bit n set when some tile in that chunk holds the value n. The constructor takes the
 * ByteMap's data array by reference, sizes the grid by whole chunks only and builds every mask.
 * After tile values change, Refresh must be run over the changed rectangle so that
 * GetRegionMaskFor, which ORs the masks of the chunks a rectangle touches, reflects them.
 */
using Dalrolor;
using Dalrolor.Map;
using Microsoft.Xna.Framework;

namespace Dalrolor.Map
{
    public class RegionMap
    {
        public byte[] Data;
        public int XDimension;
        public int YDimension;
        public ulong[] ChunkRegionMask;
        public int ChunkSize;

        public RegionMap(ByteMap byteMap, int chunkSize)
        {
            this.Data = byteMap.Data;
            XDimension = byteMap.XDimension;
            YDimension = byteMap.YDimension;
            ChunkSize = chunkSize;
            // Integer division drops partial chunks: a map 100 wide with ChunkSize 16 has 6 chunk
            // columns, and tiles 96 to 99 belong to no chunk.
            int gridWidth = XDimension / ChunkSize;
            int gridHeight = YDimension / ChunkSize;
            ChunkRegionMask = new ulong[gridWidth * gridHeight];
            Refresh(new Rectangle(0, 0, XDimension, YDimension));
        }

        public TileMap<byte> ToTileMap()
        {
            return new TileMap<byte>(XDimension, YDimension, Data);
        }

        /// <summary>
        /// ORs the masks of every chunk the rectangle touches. The start floors and the end rounds
        /// up, so partly covered chunks count: ChunkSize 16, X 20, width 30 gives chunk columns 1
        /// to 3. Trailing tiles past the last whole chunk are left out.
        /// </summary>
        public ulong GetRegionMaskFor(Rectangle coverage)
        {
            int gridWidth = XDimension / ChunkSize;
            int gridHeight = YDimension / ChunkSize;

            int gridX0 = coverage.X;
            gridX0 /= ChunkSize;
            int gridY0 = coverage.Y;
            gridY0 /= ChunkSize;

            int gridX1 = coverage.Right;
            gridX1 = System.Math.Min((gridX1 + ChunkSize - 1) / ChunkSize, gridWidth);

            int gridY1 = coverage.Bottom;
            gridY1 = System.Math.Min((gridY1 + ChunkSize - 1) / ChunkSize, gridHeight);

            ulong index = 0;
            for (int gridX = gridX0; gridX < gridX1; ++gridX)
            {
                for (int gridY = gridY0; gridY < gridY1; ++gridY)
                {
                    // Chunks are stored row by row, so chunk (2, 1) in a 6-column grid is at index
                    // 8.
                    int chunkIndex = gridX + gridY * gridWidth;
                    index |= ChunkRegionMask[chunkIndex];
                }
            }
            return index;
        }

        public void Refresh(Rectangle coverage)
        {
            int gridWidth = XDimension / ChunkSize;
            int gridHeight = YDimension / ChunkSize;

            int gridX0 = coverage.X;
            gridX0 /= ChunkSize;
            int gridY0 = coverage.Y;
            gridY0 /= ChunkSize;

            int gridX1 = coverage.Right;
            // The rounding matches GetRegionMaskFor. Only the end is clamped to the grid, so the
            // coverage has to start inside the map.
            gridX1 = System.Math.Min((gridX1 + ChunkSize - 1) / ChunkSize, gridWidth);

            int gridY1 = coverage.Bottom;
            gridY1 = System.Math.Min((gridY1 + ChunkSize - 1) / ChunkSize, gridHeight);

            for (int gridX = gridX0; gridX < gridX1; ++gridX)
            {
                for (int gridY = gridY0; gridY < gridY1; ++gridY)
                {
                    int chunkIndex = gridX + gridY * gridWidth;
                    // The mask is cleared before being rebuilt, so values no longer present in the
                    // chunk drop out.
                    ChunkRegionMask[chunkIndex] = 0;
                    for (int ix = 0; ix < ChunkSize; ++ix)
                    {
                        for (int iy = 0; iy < ChunkSize; ++iy)
                        {
                            var x = gridX * ChunkSize + ix;
                            var y = gridY * ChunkSize + iy;

                            var dataIndex = x + y * XDimension;
                            // C# uses only the low six bits of a ulong shift count, so a tile
                            // value of 64 or more sets the same bit as that value minus 64.
                            ChunkRegionMask[chunkIndex] |= 1ul << Data[dataIndex];
                        }
                    }
                }
            }
        }
    }
}
