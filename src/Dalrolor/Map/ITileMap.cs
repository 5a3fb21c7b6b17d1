namespace Dalrolor.Map {
    /// <summary>
    /// An abstract map class, internally stores an array.
    /// An abstract map can be seen as a two-dimensional
    /// grid of values. Each point on the grid is defined
    /// by a unique set of coordinates and has a value associated.
    /// It is accessible based on its coordinates.
    /// </summary>
    public interface ITileMap {
        /// <summary>
        /// Width of the map (number of columns).
        /// </summary>
        int Width { get; }
        /// <summary>
        /// Height of the map (number of rows).
        /// </summary>
        int Height { get; }
        /// <summary>
        /// If true, the underlying data has been modified and
        /// none of the cached data outside the class reflects
        /// this fact.
        /// </summary>
        bool IsDirty { get; set; }
    }

    /// <summary>
    /// Exposes the backing array directly; element type must be a value type.
    /// </summary>
    public interface ITileMapData<T> where T : struct {
        /// <summary>
        /// The array returned is the map's storage, so writes through it change the map without
        /// setting IsDirty; set IsDirty yourself after such changes.
        /// </summary>
        T[] GetRawData();
    }

    /// <summary>
    /// An implementation of the ITileMap that allows direct access
    /// to immediate child classes.
    /// </summary>
    public interface ITileMap<T> : ITileMap where T : struct {        
        /// <summary>
        /// Retrieves the value at the given coordinates.        
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <returns></returns>
        T GetAt(int x, int y);

        /// <summary>
        /// Stores the given value at the coordinates specified.
        /// </summary>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="value">value to store</param>
        void SetAt(int x, int y, T value);
    }
    
}
