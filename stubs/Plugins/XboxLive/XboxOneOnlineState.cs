// Stand-in for the Xbox Live console utilities plugin: the online states a console reports
namespace ConsoleUtils
{
	public enum XboxOneOnlineState
	{
		Local,
		Offline,
		Online,
		SignedInLive
	}
}
