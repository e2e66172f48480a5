// Stand-in for Steam: the Steamworks entry points of the local user, with callbacks queued and run each frame, and the folder through which the players of this machine share lobbies and P2P packets.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Cyrotor.Interop.Steamworks
{
	public static class SteamAPI
	{
		private static readonly Queue<EventArgs> pendingCallbacks = new Queue<EventArgs>();

		// By account of another player (its user and its game server), how many frames after their sending its P2P packets and lobby data are taken.
		internal static readonly Dictionary<uint, int> Lags = new Dictionary<uint, int>();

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

		// The shared folder: $DUNGEONS_STEAM_DIR, else dungeons-steam in the temporary folder.
		internal static string Folder
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("DUNGEONS_STEAM_DIR");
				return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "dungeons-steam") : folder;
			}
		}

		public static bool Init()
		{
			SteamUtils = new SteamUtils();
			ClearInbox(SteamUser.LocalSteamID);
			return true;
		}

		public static void RunCallbacks()
		{
			SteamMatchMaking.Poll();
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

		// The folder that holds the P2P packets sent to a user or a game server.
		internal static string Inbox(ulong steamID)
		{
			return Path.Combine(Folder, "p2p", steamID.ToString());
		}

		// Packets left over from an earlier run of the same user are not delivered.
		internal static void ClearInbox(ulong steamID)
		{
			if (Directory.Exists(Inbox(steamID)))
			{
				Directory.Delete(Inbox(steamID), true);
			}
		}

		// Written whole under another name then renamed, so that another process never reads half a file.
		internal static void WriteFile(string path, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temporary = path + "." + Environment.ProcessId + ".tmp";
			File.WriteAllText(temporary, text);
			File.Move(temporary, path, true);
		}

		internal static string ReadFile(string path)
		{
			try
			{
				return File.ReadAllText(path);
			}
			catch (IOException)
			{
				return null;
			}
		}

		internal static bool IsRunning(int processID)
		{
			try
			{
				using (Process process = Process.GetProcessById(processID))
				{
					return !process.HasExited;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
	}

	public class SteamUtils
	{
	}
}
