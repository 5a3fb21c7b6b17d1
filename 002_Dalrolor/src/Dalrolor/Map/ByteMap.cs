/*
 * ByteMap wraps one byte grid and TwoByteMap wraps two grids that share the same dimensions. Each
 * converts to a TileMap<byte> by passing its array along with XDimension and YDimension.
 */
using Dalrolor.Utility;
using Microsoft.Xna.Framework;

namespace Dalrolor.Map
{
    public class ByteMap
    {
        public byte[] Data;
        public int XDimension;
        public int YDimension;

        public TileMap<byte> ToTileMap()
        {
            return new TileMap<byte>(XDimension, YDimension, Data);
        }
    }

    public class TwoByteMap
    {
        /// <summary>
        /// Data1 and Data2 are both read with the one XDimension and YDimension below.
        /// </summary>
        public byte[] Data1;
        public byte[] Data2;
        public int XDimension;
        public int YDimension;

        public TileMap<byte> ToTileMap1()
        {
            return new TileMap<byte>(XDimension, YDimension, Data1);
        }

        public TileMap<byte> ToTileMap2()
        {
            return new TileMap<byte>(XDimension, YDimension, Data2);
        }
    }
}
