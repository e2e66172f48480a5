/// <summary>
/// T, constrained to GameState, only tags the implementation; Update gets the GameInterface.
/// </summary>
public interface IGameStateUpdatable<T> where T : GameState
{
    void Update(GameInterface gameInterface);
}
