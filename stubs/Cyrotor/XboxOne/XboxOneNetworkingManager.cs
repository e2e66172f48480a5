// Replacement for the framework's Xbox One networking manager, a plain console stand-in: the console stays offline from Xbox Live (no multiplayer, the online state never changes); the local game server and client talk through their in-process pipes.
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;

namespace Cyrotor.Unity.XboxOne
{
	public class XboxOneNetworkingManager : Manager, INetworkingService
	{
		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

		public event EventHandler<NetworkingMessageReceivedEventArgs> MessageReceived;

		public event EventHandler<NetworkingMessageReceivedEventArgs> GameServerMessageReceived;

		public bool IsMultiplayerAvailable
		{
			get { return false; }
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<INetworkingService>(this);
		}

		public void CheckOnlineState()
		{
		}

		public void RegisterMessageClass<T>() where T : Message, new()
		{
		}

		public bool SendP2PMessage(ulong steamIDRemote, byte[] message, SteamNetworking.EP2PSend sendMode, bool isHost)
		{
			return false;
		}

		public void CloseP2PSessionWithUser(ulong steamID, bool isHost)
		{
		}
	}
}
