/// <summary>
/// Adds nothing to the base, so entering it only reports its type to the server.
/// </summary>
public class GameClientState_AuthenticationFailed : GameClientState
{
    #region Constructors & Destructors

    public GameClientState_AuthenticationFailed(GameClient gameClient)
        : base(gameClient)
    {
    }

    #endregion Constructors & Destructors
}
