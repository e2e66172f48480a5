// Replacement for the framework's message box: in-process pipes for the local user, P2P packets for the others.
using System;
using System.Collections.Generic;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Networking;

namespace Cyrotor.Unity.Messaging
{
	public interface IMessageBox
	{
		object MessagePipe { get; }

		SteamNetworking.EP2PSend SteamNetworkingSendMode { get; set; }

		void Connect(ulong steamIDRemote, object messagePipe);

		void PushMessage(ref Message message, ulong userID);

		void SendMessage(ref Message message, ulong[] steamIDRemotes);

		bool TryReceiveMessage(ref IMessage value, ref ulong steamIDRemote);
	}

	public class MessageBox : IMessageBox, IDisposable
	{
		private readonly NetworkingProxy networkingProxy;
		private readonly Queue<KeyValuePair<ulong, IMessage>> messagePipe = new Queue<KeyValuePair<ulong, IMessage>>();
		private readonly Dictionary<ulong, Queue<KeyValuePair<ulong, IMessage>>> connectedPipes = new Dictionary<ulong, Queue<KeyValuePair<ulong, IMessage>>>();

		public MessageBox(NetworkingProxy networkingProxy)
		{
			this.networkingProxy = networkingProxy;
			this.SteamNetworkingSendMode = SteamNetworking.EP2PSend.k_EP2PSendReliable;
			this.networkingProxy.Hook(this.NetworkingProxy_MessageReceived, true);
		}

		public object MessagePipe
		{
			get
			{
				return this.messagePipe;
			}
		}

		public SteamNetworking.EP2PSend SteamNetworkingSendMode { get; set; }

		public void Connect(ulong steamIDRemote, object messagePipe)
		{
			this.connectedPipes[steamIDRemote] = (Queue<KeyValuePair<ulong, IMessage>>)messagePipe;
		}

		public void PushMessage(ref Message message, ulong userID)
		{
			this.messagePipe.Enqueue(new KeyValuePair<ulong, IMessage>(userID, message));
		}

		public void SendMessage(ref Message message, ulong[] steamIDRemotes)
		{
			byte[] packet = null;
			for (int index = 0; index < steamIDRemotes.Length; index++)
			{
				Queue<KeyValuePair<ulong, IMessage>> pipe;
				if (this.connectedPipes.TryGetValue(steamIDRemotes[index], out pipe))
				{
					pipe.Enqueue(new KeyValuePair<ulong, IMessage>(steamIDRemotes[index], message));
					continue;
				}
				if (packet == null)
				{
					packet = message.ToPacket();
				}
				this.networkingProxy.SendP2PMessage(steamIDRemotes[index], packet, this.SteamNetworkingSendMode);
			}
		}

		public bool TryReceiveMessage(ref IMessage value, ref ulong steamIDRemote)
		{
			if (this.messagePipe.Count == 0)
			{
				return false;
			}
			KeyValuePair<ulong, IMessage> entry = this.messagePipe.Dequeue();
			steamIDRemote = entry.Key;
			value = entry.Value;
			return true;
		}

		public void Dispose()
		{
			this.networkingProxy.Hook(this.NetworkingProxy_MessageReceived, false);
			this.connectedPipes.Clear();
			this.messagePipe.Clear();
		}

		private void NetworkingProxy_MessageReceived(object sender, NetworkingMessageReceivedEventArgs e)
		{
			this.messagePipe.Enqueue(new KeyValuePair<ulong, IMessage>(e.SteamIDRemote, e.Message));
		}
	}
}
