using System;
using Xunit;

namespace UnityPlayer.Tests
{
	public class SessionTests
	{
		[Fact]
		public void ANewSinglePlayerGameTakesTheClientThroughTheServersStatesToLaunchTheGame()
		{
			string log = Player.NewGame();
			string[] steps = { "none -> SessionState_Opened", "none -> GameServerState_InitializeServer", "none -> GameClientState_WaitingForServer", "-> GameServerState_LaunchGame", "-> GameClientState_ConnectingToServer", "-> GameClientState_ConnectedToServer", "-> GameClientState_DownloadGame", "-> GameClientState_LaunchGame" };
			int at = 0;
			foreach (string step in steps)
			{
				at = log.IndexOf(step, at, StringComparison.Ordinal);
				Assert.True(at >= 0, step + " is missing or out of order.");
			}
		}
	}
}
