/*
 * Declares the contracts for entity behaviour: a script reports through ScriptFlags which
 * callbacks it wants and can update or take messages, a component manager allocates, fetches and
 * frees components by lookup id, and a mapper fetches one entity's component or enumerates all of
 * them.
 */
using System;
using System.Collections.Generic;

namespace Dalrolor.Core
{
    public interface IEntityScript
    {
        ScriptFlags ScriptFlags { get; } // the flags for the script (does it update? draw? handle messages?)

        void Update(Entity e, Microsoft.Xna.Framework.GameTime gameTime);
        int SendMessage(Entity target, Message message, ref MessageData data, Object sender);
    }

    [Flags]
    public enum ScriptFlags
    {
        InvokeOnUpdate = 1<<0,
        InvokeOnDraw   = 1<<1,
        HandlesMessages = 1<<2
    }

    internal interface ComponentManagerBase
    {
        void FreeAtComponentLookupId(int componentLookupId);
        Component GetComponentAt(int componentLookupId);
        Component AllocateComponentForEntity(Entity e);
    }

    public interface IComponentMapper<T>
    {
        T GetComponentFor(Entity e);
        IEnumerable<T> EnumerateComponents();
    }
}
