/*
 * Registers itself as the networking service but does no networking. IsOnline reports true while
 * multiplayer reports unavailable. Message-class registration and every P2P session call return at
 * once. The three events are never raised.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Steam;
using UnityEngine; 
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

[Serializable]
public class NoSteamNetworkingManager : Manager, INetworkingService, IService
{
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<INetworkingService>(this);
		base.SetLastError(0, "Skipping the Steam API...");
		yield break;
	}

	public bool IsOnline()
	{
		return true;
	}

	public bool IsMultiplayerAvailable
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Registration is a no-op, so no message type is ever decoded or dispatched through this
	/// service.
	/// </summary>
	public void RegisterMessageClass<T>() where T : Message, new() { }

	public void UnregisterMessageClass<T>() where T : Message, new() { }

	public void OpenP2PSessionWithUser(ulong userID) { }

	public void CloseP2PSessionWithUser(ulong steamID, bool isHost) { }

	/// <summary>
	/// Returns false for every call without sending, so a caller that checks the result sees every
	/// message as not sent.
	/// </summary>
	public bool SendP2PMessage(ulong steamIDRemote, byte[] message, SteamNetworking.EP2PSend sendMode, bool isHost)
	{
		return false;
	}

	public void AcceptP2PSessionWithUser(ulong id, bool isHost) { }

	public event EventHandler<NetworkingMessageReceivedEventArgs> MessageReceived;
	public event EventHandler<NetworkingMessageReceivedEventArgs> GameServerMessageReceived;
	public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
}
