// Stand-in for the Google Universal Analytics plugin: analytics are disabled, hits are dropped
public class GoogleUniversalAnalytics
{
	public enum HitType
	{
		PAGEVIEW
	}

	public static GoogleUniversalAnalytics Instance { get; } = new GoogleUniversalAnalytics();

	public bool analyticsDisabled
	{
		get { return true; }
	}

	public void setApplicationVersion(string version)
	{
	}

	public void beginHit(HitType hitType)
	{
	}

	public void addScreenName(string screenName)
	{
	}

	public void sendHit()
	{
	}

	public void SendEventHit(string category, string action, object label, int value)
	{
	}
}
