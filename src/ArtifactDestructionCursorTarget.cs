/// <summary>
/// Lets an artifact take part in module-destruction hovering, reading health from a Health
/// component on its own game object.
/// </summary>
public class ArtifactDestructionCursorTarget : ModuleDestructionCursorTarget
{
	protected override Health GetHealthCpnt()
	{
		return base.GetComponent<Health>();
	}
}
