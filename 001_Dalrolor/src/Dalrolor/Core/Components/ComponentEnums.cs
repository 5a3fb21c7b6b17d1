/*
 * Enums for the component types: bounding shape kinds, status conditions, which properties are
 * entangled, and laser effect roles.
 */
using System;

namespace Dalrolor.Core.Components {
    public enum BoundingVolumeType : byte {
        Circle = 0,
        Box = 1
    }

    public enum Condition {
        None = 0,
        Poisoned = 1,
        Paralyzed = 2
    }

    [Flags]
    public enum EntangledProperties {
        None = 0,
        XPosition = 1,
        YPosition = 2,
        /// <summary>
        /// Position is XPosition | YPosition (1 | 2 = 3); All adds Orientation (3 | 4 = 7).
        /// </summary>
        Position = 3,
        Orientation = 4,
        All = 7
    }

    public enum LaserEffect {
        Source = 0,
        Receptor = 1,
        Deflector = 2,
        Vanish = 3,
        Filter = 4
    }
}
