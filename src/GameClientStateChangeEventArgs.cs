/// <summary>
/// Event data that keeps only the runtime type of a client state, not the state itself; a null
/// state throws when GetType is called.
/// </summary>
public class GameClientStateChangeEventArgs : System.EventArgs
{
    #region Constructors & Destructors

    public GameClientStateChangeEventArgs(GameClientState gameClientState)
    {
        this.GameClientStateType = gameClientState.GetType();
    }

    #endregion Constructors & Destructors

    #region Properties

    public System.Type GameClientStateType { get; private set; }

    #endregion Properties
}
