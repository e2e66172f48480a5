/*
 * Shows one simulation property as a localized name and a value, the value adjusted by the dungeon
 * ship description's modifier for "Dungeon/Room/Hero". Bind must run before RefreshContent,
 * because both the property and the dungeon come from it.
 */
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiItemHeroEffectPanel : GuiPanel
{
    public SimulationProperty CurrentProperty{ get; private set; }
    public AgePrimitiveLabel EffectName;
    public AgePrimitiveLabel EffectValue;
    private Dungeon dungeon;

    public void Bind(SimulationProperty property)
    {
        this.CurrentProperty = property;
        this.dungeon = SingletonManager.Get<Dungeon>(true);
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        float value = CurrentProperty.Value;
        value = SimMonoBehaviour.ApplyDescModifier(value, CurrentProperty.Name, this.dungeon.ShipDesc, "Dungeon/Room/Hero");
        // The selling cost is rounded up to a whole number, so 12.1 becomes 13; every other
        // property is shown unrounded.
        if (CurrentProperty.Name == SimulationProperties.SellingCost)
        {
            value = Mathf.CeilToInt(value);
        }
        EffectName.Text = AgeLocalizer.Instance.LocalizeString("%" + CurrentProperty.Name + "StatTitle");
        EffectValue.Text = value.ToString();
    }
}
