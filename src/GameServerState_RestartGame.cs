/*
 * Tells clients to enter GameClientState_RestartGame, then sends the server back to
 * GameServerState_LaunchGame. This restarts the chain through GameLaunchedAndReady and the dungeon
 * states.
 */
using Cyrotor.Unity.Messaging;

public class GameServerState_RestartGame : GameServerState
{
	public GameServerState_RestartGame(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_RestartGame));
		base.GameServer.SendMessageToClients(ref message);
		base.GameServer.PostStateChange(typeof(GameServerState_LaunchGame), new object[0]);
	}
}
