namespace LudumDareTest2.Systems
{
    /// <summary>
    /// Each field is a distinct bit so several can be ORed into one listen mask. A new entry needs
    /// the next unused shift.
    /// </summary>
    static class SystemDirtyBit
    {
        /// <summary>
        /// Add this to the listen flags if you want detect additions/deletions
        /// of child transform components in OnComponentAdd/Remove. It will also
        /// trigger OnComponents changed when a necessary parent changed.
        /// </summary>
        public static uint ChildTransform = 1U;
        public static uint Collision = 1U << 1;
        public static uint Emitter = 1U << 2;
        public static uint ObjectQuery = 1U << 3;
        public static uint PointLight = 1U << 4;
        public static uint Rendering = 1U << 5;
        public static uint UpdateRegionOwner = 1U << 6;
    }
}
