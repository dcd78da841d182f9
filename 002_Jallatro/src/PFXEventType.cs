/*
 * Declares PFXEventType with one member, BroadcastEvent, which is also its zero default.
 */
using UnityEngine;

public enum PFXEventType
{
	BroadcastEvent
}
