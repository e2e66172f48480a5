/*
 * Begin moves straight on to GameServerState_GameLaunchedAndReady. The game-creation handler maps
 * a creation result to a transition: success posts GameLaunchedAndReady, while cancellation, an
 * exception or a missing game send the runtime state machine to RuntimeState_OutGame.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;

public class GameServerState_LaunchGame : GameServerState
{
	private IGameService gameService;

	public GameServerState_LaunchGame(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.GameServer.PostStateChange(typeof(GameServerState_GameLaunchedAndReady), new object[0]);
	}

	public override void End(bool abort)
	{
		base.End(abort);
	}

	/// <summary>
	/// The cancelled and exception checks do not return. After a cancellation, control still
	/// reaches the e.Game check below.
	/// </summary>
	private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
	{
		if (e.Cancelled)
		{
			IRuntimeService service = Services.GetService<IRuntimeService>();
			if (service != null && service.Runtime != null)
			{
				service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			}
		}
		else if (e.Exception != null)
		{
			IRuntimeService service = Services.GetService<IRuntimeService>();
			if (service != null && service.Runtime != null)
			{
				service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			}
			// The runtime is sent to OutGame before the exception is rethrown, so the state change
			// is posted even though the handler then throws.
			throw e.Exception;
		}
		if (e.Game != null)
		{
			this.GameServer.PostStateChange(typeof(GameServerState_GameLaunchedAndReady), new object[0]);
		}
		else
		{
			IRuntimeService service = Services.GetService<IRuntimeService>();
			if (service != null && service.Runtime != null)
			{
				service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			}
			// With no game and no error reported, the runtime is sent to OutGame and an exception
			// is raised.
			throw new NotImplementedException("The game creation process has failed unexpectedly.");
		}
	}

	private void GameService_CreateGameProgressChange(object sender, CreateGameProgressChangeEventArgs e)
	{
	}
}
