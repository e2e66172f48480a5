/// <summary>
/// State whose Begin, after the base report to the server, asks the Dungeon singleton to display
/// the game; it posts no further state change itself.
/// </summary>
public class GameClientState_AllDungeonsFilled : GameClientState
{
    #region Constructors & Destructors

    public GameClientState_AllDungeonsFilled(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors

    #region Methods

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        var dungeon = SingletonManager.Get<Dungeon>();
        dungeon.DisplayGame();
    }

    #endregion Methods
}
