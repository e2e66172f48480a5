// Stand-in for Steam: P2P networking; the packets between the local user and the local game server loop back inside the process, the others go through the inboxes of the shared folder and arrive as far apart in frames as they were sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
		private long sentCount;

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
				// Named by the time it was sent, so that the receiver takes the packets of all its senders in order, and by the frame it was sent in.
				string name = string.Format("{0:D19}-{1:D9}-{2}-{3}.p2p", DateTime.UtcNow.Ticks, this.sentCount++, packet.Sender, UnityEngine.Time.frameCount);
				Directory.CreateDirectory(SteamAPI.Inbox(steamIDRemote));
				File.WriteAllBytes(Path.Combine(SteamAPI.Inbox(steamIDRemote), name + ".tmp"), message);
				File.Move(Path.Combine(SteamAPI.Inbox(steamIDRemote), name + ".tmp"), Path.Combine(SteamAPI.Inbox(steamIDRemote), name));
				return true;
			}
			this.packets.Add(packet);
			return true;
		}

		public void CloseP2PSessionWithUser(ulong steamID, bool isHost)
		{
			this.packets.RemoveAll((Packet packet) => packet.Sender == steamID && packet.ToGameServer == isHost);
			// The next session's packets are spaced from its first one.
			SteamAPI.Lags.Remove((uint)steamID);
		}

		private void Update()
		{
			this.Receive(SteamUser.LocalSteamID, false);
			if (SteamAPI.SteamGameServer != null)
			{
				this.Receive((ulong)SteamAPI.SteamGameServer.SteamID, true);
			}
			for (int index = 0; index < this.packets.Count;)
			{
				Packet packet = this.packets[index];
				if (packet.Due > UnityEngine.Time.frameCount)
				{
					index++;
					continue;
				}
				this.packets.RemoveAt(index);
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

		// Takes the packets that other processes left in the inbox of the local user or of the local game server. The processes stand for players
		// running side by side: a process's packets are due as many frames after the first one taken as they were sent after it; one taken later
		// than that is due at once, and the ones after it follow it.
		private void Receive(ulong steamID, bool toGameServer)
		{
			if (!Directory.Exists(SteamAPI.Inbox(steamID)))
			{
				return;
			}
			string[] paths = Directory.GetFiles(SteamAPI.Inbox(steamID), "*.p2p");
			Array.Sort(paths, StringComparer.Ordinal);
			foreach (string path in paths)
			{
				Packet packet = new Packet();
				string[] parts = Path.GetFileNameWithoutExtension(path).Split('-');
				packet.Data = File.ReadAllBytes(path);
				packet.Sender = ulong.Parse(parts[2]);
				packet.ToGameServer = toGameServer;
				// A user and its game server are one process, of one account.
				int sent = int.Parse(parts[3]);
				int lag;
				if (!SteamAPI.Lags.TryGetValue((uint)packet.Sender, out lag) || sent + lag < UnityEngine.Time.frameCount)
				{
					lag = SteamAPI.Lags[(uint)packet.Sender] = UnityEngine.Time.frameCount - sent;
				}
				packet.Due = sent + lag;
				this.packets.Add(packet);
				File.Delete(path);
			}
		}

		private struct Packet
		{
			public byte[] Data;
			public ulong Sender;
			public bool ToGameServer;
			public int Due;
		}
	}
}
