// Replacement for the framework's Xbox One manager, a plain stand-in: Xbox Live is not running, no gamepad events, no lobby
using Multiplayer;
using UnityEngine;

namespace Cyrotor.Unity.XboxOne
{
	public class XboxOneManager : MonoBehaviour
	{
		public static string FormatGamertag(string gamertag, object font)
		{
			return gamertag;
		}

		public void CheckControllerStatuses()
		{
		}

		public ulong GetLobbyByMultiplayerSessionReference(ServicesMultiplayerSessionReference sessionReference)
		{
			return 0uL;
		}
	}
}
