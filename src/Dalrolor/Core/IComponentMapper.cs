using System.Collections.Generic;

namespace Dalrolor.Core {
    #region ComponentMapper interface

    /// <summary>
    /// Offers a type-safe interface for components whose component mapper
    /// was identified during game loading/runtime.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IComponentMapper<T> {
        /// <summary>
        /// If the given entity has a component of this type, returns it.
        /// Otherwise returns null.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        T GetComponentFor(Entity e);
        /// <summary>
        /// Returns all components of this type, without returning
        /// any duplicates.
        /// </summary>
        /// <returns></returns>
        IEnumerable<T> EnumerateComponents();

        
    }
    #endregion
    
}
