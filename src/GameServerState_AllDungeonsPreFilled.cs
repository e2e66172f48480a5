/*
 * Tells clients to enter GameClientState_AllDungeonsPreFilled. Each Run then steps a coroutine
 * that waits until Player.AreAllPlayersDungeonFilled is true, and moves on to
 * GameServerState_AllDungeonsFilled.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Messaging;

public class GameServerState_AllDungeonsPreFilled : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_AllDungeonsPreFilled(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_AllDungeonsPreFilled));
		GameServer.SendMessageToClients(ref message);
		coroutine = Coroutine.StartCoroutine(RunAsync());
	}

	public override void Run()
	{
		base.Run();
		// The coroutine advances one step per Run; the state change is posted once it reports
		// finished.
		coroutine.Run();
		if (coroutine.IsFinished)
		{
			GameServer.PostStateChange(typeof(GameServerState_AllDungeonsFilled), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		while (!Player.AreAllPlayersDungeonFilled())
		{
			yield return null;
		}
	}

	public override void End(bool abort)
	{
		coroutine = null;
		base.End(abort);
	}
}
