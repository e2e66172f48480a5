// Stand-in for the Xbox Live data platform plugin: the events wrapper, which sends nothing
namespace DataPlatform
{
	public class Events
	{
	}
}
