/*
 * Result codes for a unique ID lookup; NoError is 0, the default.
 */
using UnityEngine;

public enum UniqueIDGetError
{
	NoError,
	CategoryNeverUsed,
	CategoryIsNull,
	IDOutOfRange,
	ObjectIsNull
}
