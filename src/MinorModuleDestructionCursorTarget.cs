/// <summary>
/// Destruction hover target for a minor module, taking its health from the nearest Health found
/// through GetComponentInParent.
/// </summary>
public class MinorModuleDestructionCursorTarget : ModuleDestructionCursorTarget
{
	protected override Health GetHealthCpnt()
	{
		return base.GetComponentInParent<Health>();
	}
}
