using Dalrolor.Core;
using Dalrolor.Core.Components;

/// <summary>
/// Handles entities that have an Aspect, a Placement and Physics, and no messages. All behaviour
/// comes from the base class.
/// </summary>
class CollisionSystem : EntitySystem
{
    public CollisionSystem() : base(
        new int[] { ComponentTypeIds.Aspect,
                    ComponentTypeIds.Placement,
                    ComponentTypeIds.Physics },
        null)
    { }
}
