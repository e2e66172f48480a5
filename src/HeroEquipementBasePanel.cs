/*
 * Shows a hero's equipment slots and stat readouts, and previews how equipping a chosen item would
 * change those stats. Bind stores the hero, the tooltip dock and the hero's Health component.
 * RefreshContent rebuilds one EquipmentSlotItem per slot. RefreshStatBonuses writes the preview
 * through RefreshComparedItemBonuses and then the current values through RefreshStats. The
 * compared item is the hovered one ahead of the selected one, and both are cleared on hide. The
 * labels are protected so a subclass can swap in its own.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cyrotor;

public class HeroEquipementBasePanel : GuiPanel
{
    [SerializeField]
    private AgeTransform equipmentTable;
    [SerializeField]
    private Transform equipmentSlotPrefab;

    // Comparing label
    [SerializeField]
    protected GUIComparingLabel healthLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel healthRegenLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel defenseLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel moveSpeedLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel dpsLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel attackPowerLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel attackCooldownLevelUpLabel;
    [SerializeField]
    protected GUIComparingLabel witLevelUpLabel;

    // Info labels
    [SerializeField]
    protected AgePrimitiveLabel healthLabel;
    [SerializeField]
    protected AgePrimitiveLabel healthRegenLabel;
    [SerializeField]
    protected AgePrimitiveLabel defenseLabel;
    [SerializeField]
    protected AgePrimitiveLabel moveSpeedLabel;
    [SerializeField]
    protected AgePrimitiveLabel dpsLabel;
    [SerializeField]
    protected AgePrimitiveLabel attackPowerLabel;
    [SerializeField]
    protected AgePrimitiveLabel attackCooldownLabel;
    [SerializeField]
    protected AgePrimitiveLabel witLabel;

    public Hero BoundHero { get; set; }

    public InventoryItem SelectedInventoryItem;

    public InventoryItem HoveredInventoryItem;

    protected AgeTransform tooltipDock;

    protected Health heroHealth;

    /// <summary>
    /// Passed as the path argument to every ApplyDescModifier call in the preview.
    /// </summary>
    private readonly string heroPath = "Dungeon/Room/Hero";

    public InventoryItem ComparedItem
    {
        get
        {
            // A hovered item wins over a selected one, and gift items are skipped. A gift hover
            // therefore falls back to the selection, and null means nothing to compare.
            if (this.HoveredInventoryItem != null && !this.HoveredInventoryItem.IsGift)
            {
                return this.HoveredInventoryItem;
            }

            if (this.SelectedInventoryItem != null && !this.SelectedInventoryItem.IsGift)
            {
                return this.SelectedInventoryItem;
            }

            return null;
        }
    }

    public virtual void Bind(Hero hero, AgeTransform tooltipDock)
    {
        this.BoundHero = hero;
        this.tooltipDock = tooltipDock;
        // RefreshStats reads health from this component, so Bind must run before any stat refresh.
        this.heroHealth = this.BoundHero.GetComponent<Health>();
    }

    public void Unbind()
    {
        // Releases only the slot widgets; the hero, dock and items stay set.
        List<EquipmentSlotItem> children = this.equipmentTable.GetChildren<EquipmentSlotItem>();

        for (int i = 0; i < children.Count; i++)
        {
            children[i].Unbind();
        }
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        // Cleared before hiding so the next show starts with no comparison.
        SelectedInventoryItem = null;
        HoveredInventoryItem = null;
        yield return base.OnHide(instant);
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        this.Unbind();

        // Equipement slots
        this.equipmentTable.ReserveChildren(this.BoundHero.EquipmentSlots.Length, this.equipmentSlotPrefab, "EquipmentSlot");
        // Each reserved row is bound to the slot at the same index of a List copy of the slot
        // array and then refreshed.
        this.equipmentTable.RefreshChildrenIList<EquipmentSlot>(new List<EquipmentSlot>(this.BoundHero.EquipmentSlots), new AgeTransform.RefreshTableItem<EquipmentSlot>(this.RefreshEquipmentSlot), true, false);
    }

    private void RefreshEquipmentSlot(AgeTransform tableSlot, EquipmentSlot slot, int index)
    {
        EquipmentSlotItem equipmentSlotItem = tableSlot.GetComponent<EquipmentSlotItem>();

        // Assumes every row from the prefab carries an EquipmentSlotItem; the row index is passed
        // along with the slot and dock.
        equipmentSlotItem.Bind(slot, tooltipDock, index);
        equipmentSlotItem.RefreshContent();
    }

    public void RefreshStatBonuses(InventoryItem item = null)
    {
        // A passed item becomes the selection, yet a non-gift hovered item still takes priority in
        // ComparedItem.
        if (item != null)
        {
            this.SelectedInventoryItem = item;
        }

        if (this.ComparedItem != null && this.BoundHero != null)
        {
            // When the hero cannot equip the compared item, neither the preview nor the current
            // stats are rewritten, and the labels keep their previous text.
            if (this.BoundHero.CanEquipItem(this.ComparedItem))
            {
                this.RefreshComparedItemBonuses();
                this.RefreshStats();
            }
        }
    }

    public void RefreshComparedItemBonuses()
    {
        if (this.BoundHero == null || this.ComparedItem == null || !this.BoundHero.CanEquipItem(this.ComparedItem))
        {
            return;
        }
        // The ship descriptor supplies the modifiers applied to the preview deltas below.
        SimulationDescriptor simDescriptor = SingletonManager.Get<Dungeon>().ShipDesc;

        float attackPower = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackPower);
        float attackCooldown = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackCooldown);
        // Current DPS, rounded, used as the baseline for the DPS change; attack power 20 with
        // cooldown 2 gives 10.
        float dps = (attackPower / attackCooldown).RoundHalfAwayFromZero();

        // The deltas start at zero. When no slot of the compared item's category is empty, the
        // block below first subtracts the equipped item's stats so the preview models a swap. With
        // a free slot the item's stats are simply added.
        float newMaxHealth = 0.0f;
        float newHealthRegen = 0.0f;
        float newDefense = 0.0f;
        float newMoveSpeed = 0.0f;
        float newAttackPower = 0.0f;
        float newAttackCooldown = 0.0f;
        float newWit = 0.0f;

        // Calculate our max Dps and stat bonus values
        if (this.BoundHero.EquipmentSlots.Any(e => e.CategoryParameters.CategoryName == this.ComparedItem.ItemConfig.CategoryParameters.CategoryName && e.EquippedItem == null) == false)
        {
            // If there is an equipped item we calculate as if we unequipped that item, first
            foreach (EquipmentSlot slot in this.BoundHero.EquipmentSlots)
            {
                // Only the first matching equipped item is subtracted, because of the break.
                if (slot.EquippedItem != null && slot.CategoryParameters.CategoryName == this.ComparedItem.ItemConfig.CategoryParameters.CategoryName)
                {
                    newMaxHealth -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.MaxHealth);
                    newHealthRegen -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.HealthRegen);
                    newDefense -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.Defense);
                    newMoveSpeed -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.MoveSpeed);
                    newAttackPower -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.AttackPower);
                    newAttackCooldown -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.AttackCooldown);
                    newWit -= slot.EquippedItem.SimulationObject.GetPropertyValue(SimulationProperties.Wit);
                    break;
                }
            }
        }

        // Then add the item, either to an open spot or to take the spot of the item we are unequipping
        newMaxHealth += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.MaxHealth);
        newHealthRegen += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.HealthRegen);
        newDefense += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.Defense);
        newMoveSpeed += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.MoveSpeed);
        // Example: an equipped item with attack power 5 swapped for one with 8 leaves
        // newAttackPower at 3, the net change.
        newAttackPower += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.AttackPower);
        newAttackCooldown += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.AttackCooldown);
        newWit += this.ComparedItem.SimulationObject.GetPropertyValue(SimulationProperties.Wit);

        //Record our final stat values on the labels
        this.healthLevelUpLabel.Text = Mathf.Ceil(SimMonoBehaviour.ApplyDescModifier(newMaxHealth, SimulationProperties.MaxHealth, simDescriptor, heroPath)).ToString();
        this.healthRegenLevelUpLabel.Text = (newHealthRegen).RoundHalfAwayFromZero().ToString();
        // Defense and the stats after it pass through the descriptor modifier for heroPath before
        // rounding half away from zero; the cooldown keeps one decimal instead.
        this.defenseLevelUpLabel.Text = (SimMonoBehaviour.ApplyDescModifier(newDefense, SimulationProperties.Defense, simDescriptor, heroPath)).RoundHalfAwayFromZero().ToString();
        this.moveSpeedLevelUpLabel.Text = (SimMonoBehaviour.ApplyDescModifier(newMoveSpeed, SimulationProperties.MoveSpeed, simDescriptor, heroPath)).RoundHalfAwayFromZero().ToString();
        float modifiedAttackPower = SimMonoBehaviour.ApplyDescModifier(newAttackPower, SimulationProperties.AttackPower, simDescriptor, heroPath);
        this.attackPowerLevelUpLabel.Text = modifiedAttackPower.RoundHalfAwayFromZero().ToString();
        float modifiedAttackCooldown = SimMonoBehaviour.ApplyDescModifier(newAttackCooldown, SimulationProperties.AttackCooldown, simDescriptor, heroPath);
        this.attackCooldownLevelUpLabel.Text = modifiedAttackCooldown.RoundWithDecimals(1).ToString();
        // Adds the modified deltas to the current raw values. For example, attack power 20 plus 4
        // over cooldown 2 plus 0 gives 12, so the label below reads 2.
        float newDps = ((attackPower + modifiedAttackPower) / (attackCooldown + modifiedAttackCooldown));

        // Don't show the 'dps' label, if the change is non-existent
        if (newDps != dps)
        {
            this.dpsLevelUpLabel.Text = (newDps - dps).RoundHalfAwayFromZero().ToString();
        }
        else
        {
            this.dpsLevelUpLabel.Text = string.Empty;
        }
        this.witLevelUpLabel.Text = (SimMonoBehaviour.ApplyDescModifier(newWit, SimulationProperties.Wit, simDescriptor, heroPath)).RoundHalfAwayFromZero().ToString();
    }

    /// <summary>
    /// Writes current values, not deltas, and needs heroHealth from Bind.
    /// </summary>
    private void RefreshStats()
    {
        float health = this.heroHealth.GetHealth();
        float maxHealth = this.heroHealth.GetMaxHealth();
        float healthRegen = this.BoundHero.GetSimPropertyValue(SimulationProperties.HealthRegen);
        float defense = this.BoundHero.GetSimPropertyValue(SimulationProperties.Defense);
        // Move speed shows MoveSpeedReal scaled by ten, so 0.45 becomes 4.5 and the label, rounded
        // up, reads 5.
        float speed = this.BoundHero.GetSimPropertyValue(SimulationProperties.MoveSpeedReal) * 10.0f;
        float attackPower = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackPower);
        float attackCooldown = this.BoundHero.GetSimPropertyValue(SimulationProperties.AttackCooldown);
        float Wit = this.BoundHero.GetSimPropertyValue(SimulationProperties.Wit);

        float dps = (attackPower / attackCooldown).RoundHalfAwayFromZero();

        // Example: health 37.2 of 80 reads "38/80".
        this.healthLabel.Text = Mathf.Ceil(health) + "/" + Mathf.Ceil(maxHealth);
        this.healthRegenLabel.Text = Mathf.Ceil(healthRegen).ToString();
        this.defenseLabel.Text = Mathf.Ceil(defense).ToString();
        this.moveSpeedLabel.Text = Mathf.Ceil(speed).ToString();
        this.attackPowerLabel.Text = Mathf.Ceil(attackPower).ToString();
        // The cooldown keeps one decimal. The other stats here round up, while DPS reuses the
        // half-away-from-zero value.
        this.attackCooldownLabel.Text = attackCooldown.RoundWithDecimals(1).ToString();
        this.dpsLabel.Text = dps.ToString();
        this.witLabel.Text = Mathf.Ceil(Wit).ToString();
    }
}
