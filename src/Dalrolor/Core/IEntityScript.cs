using Microsoft.Xna.Framework;

namespace Dalrolor.Core {
    #region EntityScript interface

    /// <summary>
    /// Scripts are shared behaviour objects; the entity is passed in each call rather than stored.
    /// </summary>
    public interface IEntityScript {
        /// <summary>
        /// Determines how and where this script wants to be invoked.
        /// </summary>
        ScriptFlags ScriptFlags { get; }
       
        /// <summary>
        /// This method is invoked for entities that have this script attached.
        /// </summary>
        /// <param name="gameTime"></param>
        void Update(Entity e, GameTime gameTime);

        /// <summary>
        /// This method is created for entities that have this script attached.
        /// You can use this method to react to in-game events for your entity.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>To make the operation fail, return something else than 0</returns>
        int SendMessage(Entity target, Message message, ref MessageData data, object sender);
    }
    #endregion
}
