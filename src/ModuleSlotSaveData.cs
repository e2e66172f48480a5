/*
 * Saved module slot: ID, slot category, module category, module config name and module level.
 */
using Cyrotor;

public struct ModuleSlotSaveData
{
    public int SlotID;
    public StaticString SlotCategory;
    public ModuleCategory ModuleCategory;
    public string ModuleConfigName;
    public int ModuleLevel;
}
