/*
 * Message kinds sent to entities and their handlers, plus flags that can mark a message.
 */
using System;

namespace Dalrolor.Core {
    public enum Message {
        SetPhysicsObjectPosition = 0,
        AddItemToInventory = 1,
        DropItem = 2,
        SetVisible = 3,
        SetSecondsForExpiry = 4,
        Talk = 5,
        SetAnimation = 6,
        CrossFadeAnimation = 7,
        AddTopic = 8,
        MarkTopicAsUsed = 9,
        SetFlag = 10,
        GetFlag = 11,
        AddScript = 12,
        EntanglementOriginator = 13,
        /// <summary>
        /// MaxMessageTypes equals the number of entries before it (0 to 13).
        /// </summary>
        MaxMessageTypes = 14
    }

    [Flags]
    enum MessageFlags {
        None = 0,
        Persistable = 1
    }
}
