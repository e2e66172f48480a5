/// <summary>
/// On confirm, removes the Module on the same GameObject, then animates the construction-mode
/// destruction icon.
/// </summary>
public class ModuleSelectable : GameSelectable
{
    private Module module;

    protected virtual void Awake()
    {
        this.module = base.GetComponent<Module>();
    }

    public override void Confirm(Control confirmedControl)
    {
        base.Confirm(confirmedControl);
        MajorModule component = base.GetComponent<MajorModule>();
        // Modules still being built and crystal major modules are never removed here; unremovable
        // or dead modules are skipped too.
        if (this.module.IsBuilding)
        {
            return;
        }

        if (component != null && component.IsCrystal)
        {
            return;
        }

        if (!this.module.Config.Unremovable && this.module.HealthCpnt.IsAlive())
        {
            this.module.DoRemove(false);
            SingletonManager.Get<ConstructionModeDestructionPane>(true).DestructionIcon.StartAllModifiers(true, false);
        }
    }
}
