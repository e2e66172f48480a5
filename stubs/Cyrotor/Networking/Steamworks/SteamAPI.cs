// Stand-in for Steam: the Steamworks entry points of one local user, with callbacks queued and run each frame.
using System;
using System.Collections.Generic;

namespace Cyrotor.Interop.Steamworks
{
	public static class SteamAPI
	{
		private static readonly Queue<EventArgs> pendingCallbacks = new Queue<EventArgs>();

		static SteamAPI()
		{
			SteamUser = new SteamUser();
			SteamFriends = new SteamFriends();
			SteamApps = new SteamApps();
			SteamUserStats = new SteamUserStats();
			SteamMatchMaking = new SteamMatchMaking();
			SteamGameServerNetworking = new SteamGameServerNetworking();
		}

		internal static event Action<EventArgs> CallbackReceived;

		public static SteamUser SteamUser { get; private set; }

		public static SteamFriends SteamFriends { get; private set; }

		public static SteamApps SteamApps { get; private set; }

		public static SteamUserStats SteamUserStats { get; private set; }

		public static SteamMatchMaking SteamMatchMaking { get; private set; }

		public static SteamGameServerNetworking SteamGameServerNetworking { get; private set; }

		public static SteamUtils SteamUtils { get; private set; }

		public static SteamGameServer SteamGameServer { get; internal set; }

		public static bool Init()
		{
			SteamUtils = new SteamUtils();
			return true;
		}

		public static void RunCallbacks()
		{
			while (pendingCallbacks.Count > 0)
			{
				EventArgs callback = pendingCallbacks.Dequeue();
				if (CallbackReceived != null)
				{
					CallbackReceived(callback);
				}
			}
		}

		internal static void PostCallback(EventArgs callback)
		{
			pendingCallbacks.Enqueue(callback);
		}
	}

	public class SteamUtils
	{
	}
}
