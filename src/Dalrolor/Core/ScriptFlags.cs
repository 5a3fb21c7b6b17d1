using System;
using Microsoft.Xna.Framework;

namespace Dalrolor.Core {
    #region ScriptManager interface

    /// <summary>
    /// Combinable bit flags; each value must stay a distinct power of two.
    /// </summary>
    [Flags]
    public enum ScriptFlags {
        /// <summary>
        /// This script wants its update method to be invoked (every frame for
        /// every entity with that script attached).
        /// </summary>
        InvokeOnUpdate = 1,

        /// <summary>
        /// This script wants to be invoked at some point within a
        /// drawing cycle.
        /// The exact moment is to be determined by the draw method.
        /// </summary>
        InvokeOnDraw = 2,

        /// <summary>
        /// This script wants to handle messages.
        /// </summary>
        HandlesMessages = 4
    }
    
    #endregion
}
