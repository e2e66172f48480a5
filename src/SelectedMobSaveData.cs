/*
 * Saved counterpart of SelectedMob: a mob class name in place of the MobConfig, plus IsNew.
 */
using Cyrotor;

public struct SelectedMobSaveData
{
    public StaticString MobClassName;
    public bool IsNew;
}
