/// <summary>
/// Value bundle pairing a room and a door tag with arrays of mandatory and forbidden template tags
/// carried recursively; the constructor stores references to those arrays rather than copying them.
/// </summary>
public struct DoorSpotData
{
	public Room Room;

	public string DoorTag;

	public TemplateTag[] RecursiveMandatoryTags;

	public TemplateTag[] RecursiveForbiddenTags;

	public DoorSpotData(Room room, string tag, TemplateTag[] recursiveMandatoryTags, TemplateTag[] recursiveForbiddenTags)
	{
		this.Room = room;
		this.DoorTag = tag;
		this.RecursiveMandatoryTags = recursiveMandatoryTags;
		this.RecursiveForbiddenTags = recursiveForbiddenTags;
	}
}
