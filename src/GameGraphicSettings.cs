public class GameGraphicSettings
{
	public bool HxLightTotallyDeactivated { get; }

	public bool HxDungeonMeshPackingDeactivated { get; }
}
