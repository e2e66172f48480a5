/*
 * Tells clients to enter GameClientState_AllDungeonsFilled. Unlike the earlier dungeon states, it
 * starts no coroutine and posts no further server state change itself.
 */
using Cyrotor;
using Cyrotor.Unity.Messaging;
using UnityEngine;

public class GameServerState_AllDungeonsFilled : GameServerState
{
	public GameServerState_AllDungeonsFilled(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_AllDungeonsFilled));
		GameServer.SendMessageToClients(ref message);
	}
}
