/*
 * State that subscribes to the game service's creation events, starts creating a game, and on
 * completion posts GameClientState_GameLaunched if a game was produced. Cancellation, an error or
 * a null game throw from the completion handler. End removes both handlers.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;


public class GameClientState_LaunchGame : GameClientState
{
    private IGameService gameService;

    public GameClientState_LaunchGame(GameClient gameClient)
        : base(gameClient)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        this.gameService = Services.GetService<IGameService>();
        this.gameService.CreateGameComplete += this.GameService_CreateGameComplete;
        this.gameService.CreateGameProgressChange += this.GameService_CreateGameProgressChange;

        // Handlers are attached before CreateGame, so a completion raised during the call still
        // reaches this state.
        this.gameService.CreateGame();
    }

    public override void End(bool abort)
    {
        base.End(abort);

        // End relies on Begin having set gameService.
        this.gameService.CreateGameComplete -= this.GameService_CreateGameComplete;
        this.gameService.CreateGameProgressChange -= this.GameService_CreateGameProgressChange;
    }

    private void GameService_CreateGameComplete(object sender, CreateGameCompleteEventArgs e)
    {
        if (e.Cancelled)
        {
            throw new System.NotImplementedException("The game creation process was canceled.");
        }

        if (e.Exception != null)
        {
            // Rethrowing the stored exception this way resets its stack trace.
            throw e.Exception;
        }

        if (e.Game != null)
        {
            this.GameClient.PostStateChange(typeof(GameClientState_GameLaunched));
        }
        else
        {
            throw new System.NotImplementedException("The game creation process has failed unexpectedly.");
        }
    }

    private void GameService_CreateGameProgressChange(object sender, CreateGameProgressChangeEventArgs e)
    {
    }
}
