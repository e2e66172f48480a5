public enum InteractivityLockReason
{
	Authentication,
	NetworkConnectionLost
}
