/// <summary>
/// Enables the artifact's hover cursor only while the game control service reports that module
/// destruction mode is off.
/// </summary>
public class ArtifactSelectCursorTarget : CursorTarget
{
	protected override bool IsActive()
	{
        return !global::Cyrotor.Unity.Framework.Services.GetService<global::IGameControlService>().ModuleDestructionMode;
	}
}
