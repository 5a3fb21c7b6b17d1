using Microsoft.Xna.Framework;

namespace Dalrolor.Map {
    /// <summary>
    /// This interface is similar to the ITileMap interface
    /// but doesn't store integers. This makes no real difference
    /// except that when working on heightmaps, we want to assume
    /// that the stored values are floats rather than integers
    /// forever. The same is somewhat arbitrarily true for the
    /// water map.
    /// </summary>
    public interface IHeightMap {
        /// <summary>
        /// Returns a direct copy of the internal height map.
        /// </summary>
        /// <returns></returns>
        float[] GetHeightData();
        /// <summary>
        /// Retrieves the width of the underlying height map.
        /// </summary>
        /// <returns></returns>
        int Width { get; }

        /// <summary>
        /// Retrieves the height of the underlying height map.
        /// </summary>
        /// <returns></returns>
        int Height { get; }

        /// <summary>
        /// Retrieves the altitude at a certain position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        float GetHeightAt(Vector3 position);

        /// <summary>
        /// Retrieves the altitude at a certain position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        float GetHeightAt(Vector2 position);

        /// <summary>
        /// Retrieves the water altitude at a certain position.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        float GetWaterHeightAt(Vector2 position);
        /// <summary>
        /// Transforms the given 2d position into a 3d position
        /// where its z component is assigned a meaningful
        /// value by getting info about the underlying height
        /// map.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        Vector3 To3D(Vector2 position);
    }
}
