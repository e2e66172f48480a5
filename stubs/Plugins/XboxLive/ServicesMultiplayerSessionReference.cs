// Stand-in for the Xbox Live multiplayer plugin: a reference to a multiplayer session (none exist here)
namespace Multiplayer
{
	public class ServicesMultiplayerSessionReference
	{
		public string SessionName { get; }
	}
}
