// Replacement for the framework's session base: mode, opened state, game server id and the slot lobby-data keys.
using Cyrotor.Interop.Steamworks;

namespace Cyrotor.Unity.Session
{
	public abstract class SessionBase
	{
		public const string LOBBYDATA_SLOT_INDEX_BY_PLAYER_ID = "SlotIndexByPlayerID_{0}";
		public const string LOBBYDATA_KICK_BY_SLOT_INDEX = "KickBySlotIndex_{0}";

		public enum ErrorLevel
		{
			Fatal
		}

		public bool IsOpened { get; protected internal set; }

		public SessionMode SessionMode { get; protected set; }

		public SteamID ServerId { get; protected set; }
	}
}
