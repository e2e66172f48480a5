/// <summary>
/// Graph debug display modes, running from areas through G, H and F to tags.
/// </summary>
public enum GraphDebugMode
{
	Areas,
	G,
	H,
	F,
	Penalty,
	Connections,
	Tags
}
