/*
 * Tells clients to enter GameClientState_AllDungeonsInstantiated. Each Run then steps a coroutine
 * that waits until Player.AreAllPlayersDungeonCreated is true, and moves on to
 * GameServerState_AllDungeonsCreated.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Messaging;

public class GameServerState_AllDungeonsInstantiated : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_AllDungeonsInstantiated(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_AllDungeonsInstantiated));
		GameServer.SendMessageToClients(ref message);
		coroutine = Coroutine.StartCoroutine(RunAsync());
	}

	public override void Run()
	{
		base.Run();
		// Begin creates the coroutine, and End clears it, so Run relies on being called only
		// between the two.
		coroutine.Run();
		if (coroutine.IsFinished)
		{
			GameServer.PostStateChange(typeof(GameServerState_AllDungeonsCreated), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		while (!Player.AreAllPlayersDungeonCreated())
		{
			yield return null;
		}
		// This is logged once, when the wait loop ends.
		Diagnostics.Log("All clients are GameClientState_DungeonCreated!", new object[0]);
	}

	public override void End(bool abort)
	{
		coroutine = null;
		base.End(abort);
	}
}
