/*
 * Contract for a height grid sized Width by Height, giving raw height samples and height and
 * water-height lookups by position.
 */
using Microsoft.Xna.Framework;

namespace Dalrolor.Map
{
    public interface IHeightMap
    {
        float[] GetHeightData();
        int Width { get; }
        int Height { get; }

        float GetHeightAt(Vector3 position);
        float GetHeightAt(Vector2 position);
        float GetWaterHeightAt(Vector2 position);
        Vector3 To3D(Vector2 position);
    }
}
