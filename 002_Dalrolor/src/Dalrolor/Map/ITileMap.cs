/*
 * Layered tile-map contracts: a non-generic base carries the size and a settable dirty flag, and
 * struct-typed interfaces add per-cell and raw-array access.
 */
namespace Dalrolor.Map
{
    public interface ITileMap
    {
        int Width { get; }
        int Height { get; }
        bool IsDirty { get; set; }
    }

    public interface ITileMapData<T> where T : struct
    {
        T[] GetRawData();
    }

    public interface ITileMap<T> : ITileMap where T : struct
    {
        T GetAt(int x, int y);
        void SetAt(int x, int y, T value);
    }
}
