// Stand-in for Steam: P2P networking; the packets of the local user and of the local game server loop back inside the process.
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Networking;

namespace Cyrotor.Unity.Steam
{
	public class SteamNetworkingManager : Manager, INetworkingService
	{
		private readonly Dictionary<short, Func<Message>> messageClasses = new Dictionary<short, Func<Message>>();
		private readonly List<Packet> packets = new List<Packet>();

		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

		public event EventHandler<NetworkingMessageReceivedEventArgs> MessageReceived;

		public event EventHandler<NetworkingMessageReceivedEventArgs> GameServerMessageReceived;

		public bool IsMultiplayerAvailable
		{
			get
			{
				return SteamAPI.SteamUtils != null;
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<INetworkingService>(this);
		}

		public void RegisterMessageClass<T>() where T : Message, new()
		{
			this.messageClasses[new T().ID] = () => new T();
		}

		public bool SendP2PMessage(ulong steamIDRemote, byte[] message, SteamNetworking.EP2PSend sendMode, bool isHost)
		{
			ulong gameServerID = (SteamAPI.SteamGameServer != null) ? (ulong)SteamAPI.SteamGameServer.SteamID : 0UL;
			Packet packet = new Packet();
			packet.Data = message;
			packet.Sender = (isHost && gameServerID != 0UL) ? gameServerID : SteamUser.LocalSteamID;
			packet.ToGameServer = !isHost && steamIDRemote == gameServerID && gameServerID != 0UL;
			if (steamIDRemote != SteamUser.LocalSteamID && !packet.ToGameServer)
			{
				return false;
			}
			this.packets.Add(packet);
			return true;
		}

		public void CloseP2PSessionWithUser(ulong steamID, bool isHost)
		{
			this.packets.RemoveAll((Packet packet) => packet.Sender == steamID && packet.ToGameServer == isHost);
		}

		private void Update()
		{
			while (this.packets.Count > 0)
			{
				Packet packet = this.packets[0];
				this.packets.RemoveAt(0);
				Func<Message> create;
				if (!this.messageClasses.TryGetValue(BitConverter.ToInt16(packet.Data, 0), out create))
				{
					Diagnostics.LogWarning("[Steam] Dropping a P2P packet of unregistered message id {0}.", BitConverter.ToInt16(packet.Data, 0));
					continue;
				}
				Message message = create();
				message.FromPacket(packet.Data);
				EventHandler<NetworkingMessageReceivedEventArgs> handler = packet.ToGameServer ? this.GameServerMessageReceived : this.MessageReceived;
				if (handler != null)
				{
					handler(this, new NetworkingMessageReceivedEventArgs(message, packet.Sender));
				}
			}
		}

		private struct Packet
		{
			public byte[] Data;
			public ulong Sender;
			public bool ToGameServer;
		}
	}
}
