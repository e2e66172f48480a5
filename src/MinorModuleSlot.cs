/*
 * Highlights a minor module slot while the minor module category is selected. The slot loses its
 * highlight when the category is deselected or the room loses power. Activate subscribes to the
 * selection events and to the room's power changes, and OnDestroy removes those subscriptions only
 * if Activate ran. The power pulse effect can be swapped for the dungeon's alternative
 * minor-module effect.
 */
using UnityEngine;

public class MinorModuleSlot : ModuleSlot
{
    public override void Activate()
    {
        base.Activate();
        this.gameEventManager.OnMinorModuleCategorySelected += new MinorModuleCategorySelectedEventHandler(this.OnMinorModuleCategorySelected);
        this.gameEventManager.OnMinorModuleCategoryUnselected += new MinorModuleCategoryUnselectedEventHandler(this.OnMinorModuleCategoryUnselected);
        this.ParentRoom.OnRoomPowerChanged += new Room.RoomPowerChangedEventHandler(this.OnParentRoomPowerChanged);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (activated)
        {
            if (gameEventManager != null)
            {
                gameEventManager.OnMinorModuleCategorySelected -= new MinorModuleCategorySelectedEventHandler(OnMinorModuleCategorySelected);
                gameEventManager.OnMinorModuleCategoryUnselected -= new MinorModuleCategoryUnselectedEventHandler(OnMinorModuleCategoryUnselected);
            }

            if (ParentRoom != null)
            {
                ParentRoom.OnRoomPowerChanged -= new Room.RoomPowerChangedEventHandler(OnParentRoomPowerChanged);
            }
        }
    }

    private void OnMinorModuleCategorySelected()
    {
        // Unlike the major module slot, selection highlights the slot without checking room power.
        Highlight();
    }

    private void OnMinorModuleCategoryUnselected()
    {
        UnHighlight();
    }

    private void OnParentRoomPowerChanged(bool powered)
    {
        if (powered)
        {
            if (gameControlManager.IsMinorModuleCategorySelected)
            {
                Highlight();
            }
        }
        else
        {
            UnHighlight();
        }
    }

    protected override GameObject GetPowerVFXPrefab()
    {
        // The alternative pulse effect comes from the dungeon and is used when the ship config
        // asks for it. Otherwise the slot uses its own prefab.
        return this.dungeon!.ShipConfig.UseAlternativePulseFX ? this.dungeon.PowerPulseMinorModuleAlternativeVFXPfb : this.powerVFXPfb;
    }
}
