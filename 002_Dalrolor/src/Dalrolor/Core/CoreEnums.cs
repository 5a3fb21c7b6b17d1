/*
 * Declares the engine's enumerations: kinds of message that systems handle, a flag for persistable
 * messages, shallow or deep choices for freeing and enumerating entities, and kinds of canonical
 * string.
 */
using System;

namespace Dalrolor.Core
{
    public enum Message
    {
        SetPhysicsObjectPosition,
AddItemToInventory,
DropItem,
SetVisible,
SetSecondsForExpiry,
Talk,
SetAnimation,
CrossFadeAnimation,
AddTopic,
MarkTopicAsUsed,
SetFlag,
GetFlag,
AddScript,
/// <summary>
/// EntanglementSystem handles this, reading the property to originate from MessageData.Int32.
/// </summary>
EntanglementOriginator,
/// <summary>
		/// Max message types.
		/// </summary>
		MaxMessageTypes,
	}

    /// <summary>
    /// Message flags for the core entity system.
    /// </summary>
    [Flags]
    enum MessageFlags
    {
        None,
        Persistable = 1 << 0,
    };

    public enum EntityFreeOptions
    {
        Shallow,
        Deep,
    }

    public enum EntityEnumeration
    {
        Shallow,
        Deep,
    }

    public enum CanonicalStringType
    {
        None,
        Display,
        Hash,
    }
}
