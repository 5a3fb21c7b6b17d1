/*
 * Holds grids of per-tile bytes stored row by row with index x + y * XDimension, and builds
 * TileMap objects from those arrays. RegionMap adds a coarse index: the map is cut into ChunkSize
 * squares, and each chunk gets a 64-bit mask with bit n set when any tile in it holds value n. The
 * constructor fills every mask through Refresh. After tiles change, calling Refresh over the
 * changed rectangle rebuilds those chunks, and GetRegionMaskFor ORs together the masks of the
 * chunks a rectangle touches to tell which values may occur there.
 */
using Dalrolor.Utility;


namespace Dalrolor.Map
{
    public class ByteMap
    {
        public int XDimension;
        public int YDimension;
        public byte[] Data;
        public TileMap<byte> ToTileMap()
        {
            return new TileMap<byte>(XDimension, YDimension, Data);
        }

    }

    public class TwoByteMap
    {
        public int XDimension;
        public int YDimension;
        public byte[] Data1;
        public byte[] Data2;

        public TileMap<byte> ToTileMap1()
        {
            return new TileMap<byte>(XDimension, YDimension, Data1);
        }
        public TileMap<byte> ToTileMap2()
        {
            return new TileMap<byte>(XDimension, YDimension, Data2);
        }
    }

    public class RegionMap
    {
        public int XDimension;
        public int YDimension;
        public byte[] Data;

        /// <summary>
        /// One mask per whole chunk, indexed chunkX + chunkY * chunkXDimension.
        /// </summary>
        public ulong[] ChunkRegionMask;
        public int ChunkSize;

        public RegionMap(ByteMap byteMap, int chunkSize)
        {
            Data = byteMap.Data;
            XDimension = byteMap.XDimension;
            YDimension = byteMap.YDimension;

            ChunkSize = chunkSize;

            // Integer division drops partial chunks: a 100-wide map with ChunkSize 16 has 6 chunk
            // columns, and tiles 96 to 99 get no mask.
            int chunkXDimension = XDimension / ChunkSize;
            int chunkYDimension = YDimension / ChunkSize;
            ChunkRegionMask = new ulong[chunkXDimension * chunkYDimension];

            Refresh(new Microsoft.Xna.Framework.Rectangle(0, 0, XDimension, YDimension));
        }

        public TileMap<byte> ToTileMap()
        {
            return new TileMap<byte>(XDimension, YDimension, Data);
        }

        public ulong GetRegionMaskFor(Microsoft.Xna.Framework.Rectangle coverage)
        {
            int chunkXDimension = XDimension / ChunkSize;
            int chunkYDimension = YDimension / ChunkSize;

            int xMin = coverage.X;
            // Rounds down to the chunk holding the left edge, so X 20 with ChunkSize 16 gives
            // chunk 1.
            xMin /= ChunkSize;

            int yMin = coverage.Y;
            yMin /= ChunkSize;

            int xMax = coverage.Right;
            // Rounds the exclusive right edge up to whole chunks. Right 33 with ChunkSize 16 gives
            // 3, so chunk 2 is covered. Trailing tiles past the last whole chunk are left out.
            xMax = System.Math.Min((xMax + (ChunkSize - 1)) / ChunkSize, chunkXDimension);

            int yMax = coverage.Bottom;
            yMax = System.Math.Min((yMax + (ChunkSize - 1)) / ChunkSize, chunkYDimension);

            ulong result = 0UL;

            // Only the far edge is kept to the whole chunks, so the rectangle must lie inside the
            // map or the index runs out of range.
            for (int x = xMin; x < xMax; x++)
            {
                for (int y = yMin; y < yMax; y++)
                {
                    int index = x + y * chunkXDimension;
                    result |= ChunkRegionMask[index];
                }
            }

            return result;
        }

        public void Refresh(Microsoft.Xna.Framework.Rectangle coverage)
        {
            int chunkXDimension = XDimension / ChunkSize;
            int chunkYDimension = YDimension / ChunkSize;

            int xMin = coverage.X;
            xMin /= ChunkSize;

            int yMin = coverage.Y;
            yMin /= ChunkSize;

            int xMax = coverage.Right;
            xMax = System.Math.Min((xMax + (ChunkSize - 1)) / ChunkSize, chunkXDimension);

            int yMax = coverage.Bottom;
            yMax = System.Math.Min((yMax + (ChunkSize - 1)) / ChunkSize, chunkYDimension);

            for (int x = xMin; x < xMax; x++)
            {
                for (int y = yMin; y < yMax; y++)
                {
                    int index = x + y * chunkXDimension;
                    // The mask is rebuilt from zero so that values no longer present in the chunk
                    // drop out.
                    ChunkRegionMask[index] = 0;
                    for (int subX = 0; subX < ChunkSize; subX++)
                    {
                        for (int subY = 0; subY < ChunkSize; subY++)
                        {
                            // Chunk (x, y) starts at tile (x * ChunkSize, y * ChunkSize); with
                            // ChunkSize 16 and XDimension 100, chunk (1, 2) at sub (3, 4) reads
                            // index 19 + 36 * 100 = 3619.
                            int mapIndex = x * ChunkSize + subX + (y * ChunkSize + subY) * XDimension;
                            // Tile values are expected below 64, because C# masks a ulong shift
                            // count to six bits, so a value of 64 would set bit 0.
                            ChunkRegionMask[index] |= 1UL << Data[mapIndex];
                        }
                    }

                }
            }
        }
    }
}
