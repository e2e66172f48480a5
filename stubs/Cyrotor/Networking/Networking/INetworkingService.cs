// Replacement for the framework's networking service contract and the proxy a message box sends through.
using System;
using ConsoleUtils;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

namespace Cyrotor.Unity.Networking
{
	public interface INetworkingService : IService
	{
		event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

		event EventHandler<NetworkingMessageReceivedEventArgs> MessageReceived;

		event EventHandler<NetworkingMessageReceivedEventArgs> GameServerMessageReceived;

		bool IsMultiplayerAvailable { get; }

		void RegisterMessageClass<T>() where T : Message, new();

		bool SendP2PMessage(ulong steamIDRemote, byte[] message, SteamNetworking.EP2PSend sendMode, bool isHost);

		void CloseP2PSessionWithUser(ulong steamID, bool isHost);
	}

	public class NetworkingMessageReceivedEventArgs : EventArgs
	{
		public NetworkingMessageReceivedEventArgs(IMessage message, ulong steamIDRemote)
		{
			this.Message = message;
			this.SteamIDRemote = steamIDRemote;
		}

		public IMessage Message { get; private set; }

		public ulong SteamIDRemote { get; private set; }
	}

	public class ConnectionStateChangedEventArgs : EventArgs
	{
		public ConnectionStateChangedEventArgs(XboxOneOnlineState onlineState)
		{
			this.OnlineState = onlineState;
		}

		public XboxOneOnlineState OnlineState { get; private set; }
	}

	public class NetworkingProxy
	{
		private readonly bool isHost;

		public NetworkingProxy(bool isHost)
		{
			this.isHost = isHost;
		}

		private static INetworkingService Service
		{
			get
			{
				return Services.GetService<INetworkingService>();
			}
		}

		public void CloseP2PSessionWithUser(ulong steamID)
		{
			if (Service != null)
			{
				Service.CloseP2PSessionWithUser(steamID, this.isHost);
			}
		}

		internal bool SendP2PMessage(ulong steamIDRemote, byte[] packet, SteamNetworking.EP2PSend sendMode)
		{
			return Service != null && Service.SendP2PMessage(steamIDRemote, packet, sendMode, this.isHost);
		}

		internal void Hook(EventHandler<NetworkingMessageReceivedEventArgs> handler, bool hook)
		{
			INetworkingService service = Service;
			if (service == null)
			{
				return;
			}
			if (this.isHost && hook)
			{
				service.GameServerMessageReceived += handler;
			}
			else if (this.isHost)
			{
				service.GameServerMessageReceived -= handler;
			}
			else if (hook)
			{
				service.MessageReceived += handler;
			}
			else
			{
				service.MessageReceived -= handler;
			}
		}
	}
}
