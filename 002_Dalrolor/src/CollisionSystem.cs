/*
 * Entity system built with the Aspect, Placement and Sphere type ids and a one-element message
 * array; it adds no behavior.
 */
using Dalrolor.Core;
using Dalrolor.Core.Components;
using Microsoft.Xna.Framework;

class CollisionSystem : EntitySystem
{
    public CollisionSystem()
        : base(
        new int[] { Aspect.StaticTypeId, Placement.StaticTypeId, Sphere.StaticTypeId },
        new Message[1])
    {
    }
}
