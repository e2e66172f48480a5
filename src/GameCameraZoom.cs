/// <summary>
/// Camera zoom levels: default, zoomed in and zoomed out.
/// </summary>
public enum GameCameraZoom
{
	Default,
	ZoomedIn,
	ZoomedOut
}
