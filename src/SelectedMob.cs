/// <summary>
/// A chosen MobConfig together with a flag that marks it as new.
/// </summary>
public struct SelectedMob
{
    public MobConfig MobCfg;
    public bool IsNew;
}
