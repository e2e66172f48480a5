/// <summary>
/// Enumerates three community events: EndlessDay, FreeWeekend and Halloween.
/// </summary>
public enum CommunityEvent
{
	EndlessDay,
	FreeWeekend,
	Halloween
}
