using Dalrolor.Core;
using Dalrolor.Core.Components;

/// <summary>
/// Handles entities that have components 1, 3 and 5 and receives Update messages. All behaviour
/// comes from the base class.
/// </summary>
class CollisionSystem : EntitySystem
{
    public CollisionSystem() : base(
        new int[] { 1, 
                    3,
                    5 },
        null)
    { }
}
