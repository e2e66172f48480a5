/*
 * When selected, looks up the HeroStatsPanel singleton on first use, then uses Unity's Invoke to
 * call the panel method named by the serialized CallbackName.
 */
using UnityEngine;

public class PassiveSkillSelectable : AGESelectable
{
    [SerializeField]
    private string CallbackName;

    private HeroStatsPanel heroStatsPanel;

    public override void OnSelect(bool silent = false)
    {
        if (this.heroStatsPanel == null)
        {
            this.heroStatsPanel = SingletonManager.Get<HeroStatsPanel>(true);
        }
        this.heroStatsPanel.Invoke(this.CallbackName, 0f);
    }
}
