/*
 * Gives each of seven systems its own single bit, 1 through 64, so any set of them can be ORed
 * into one uint mask.
 */
using Dalrolor.Utility;

namespace LudumDareTest2.Systems
{
    internal static class SystemDirtyBit
    {
        public static uint ChildTransform = 1U;
        public static uint Collision = 2U;
        public static uint Emitter = 4U;
        public static uint ObjectQuery = 8U;
        public static uint PointLight = 16U;
        public static uint Rendering = 32U;
        public static uint UpdateRegionOwner = 64U;
    }
}
