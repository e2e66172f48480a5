/// <summary>
/// A Health whose maximum comes from the lure max energy property. Reaching zero empties it and
/// switches lure mode off instead of dying. It may also regenerate instantly during the strategy
/// phase when it has no room element or its room is powered.
/// </summary>
public class Energy : Health
{
    private MinorModule minorModule;

    protected override void Awake()
    {
        base.Awake();
        this.minorModule = GetComponent<MinorModule>();
        this.healthBar = GetComponent<EnergyBarDisplayer>();
    }

    public override float GetMaxHealth()
    {
        return this.SimMB.GetSimPropertyValue(SimulationProperties.LureMaxEnergy);
    }

    protected override void Death(ulong attackerOwnerPlayerID = 0UL)
    {
        DoSetHealthValue(0f);
        this.minorModule.SwitchLureMode(false);
    }

    protected override bool ShouldInstantRegen(float healthRegen)
    {
        return (this.dungeon.CurrentGamePhase == GamePhase.Strategy && (this.roomElement == null || this.roomElement.ParentRoom.IsPowered)) || base.ShouldInstantRegen(healthRegen);
    }
}
