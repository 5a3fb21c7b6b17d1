namespace Dalrolor.Core {
    #region ComponentManager interface

    /// <summary>
    /// This interface is just used internally by the ComponentManager class
    /// to manage the various mappers without knowing about generics.
    /// </summary>
    interface ComponentManagerBase
    {
        /// <summary>
        /// Lookup ids index each manager's storage, letting non-generic code free and fetch
        /// components.
        /// </summary>
        void FreeAtComponentLookupId(int componentLookupId);
        Component GetComponentAt(int componentLookupId);
        Component AllocateComponentForEntity(Entity e);
    }

    #endregion
}
