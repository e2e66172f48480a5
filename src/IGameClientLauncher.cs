/// <summary>
/// Contract that launches a game client and exposes a client instance.
/// </summary>
public interface IGameClientLauncher
{
	IGameClient GameClient
	{
		get;
	}

	void Launch();
}
