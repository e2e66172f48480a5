/// <summary>
/// Situations that call for a dialog: opening a door, repairing a module, removing a crystal, or
/// being wounded.
/// </summary>
public enum SituationDialogType
{
    OpenDoor,
    RepairModule,
    RemoveCrystal,
    Wounded
}
