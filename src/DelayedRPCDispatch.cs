/*
 * Outgoing message held back until DispatchTime, with its sender and Steam send mode.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

public struct DelayedRPCDispatch
{
	public Message Message;

	public float DispatchTime;

	public ulong SenderID;

	public SteamNetworking.EP2PSend SendMode;
}
