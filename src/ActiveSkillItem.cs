/*
 * Shows one hero's active skill as a button, with a sweeping sector while the skill runs, a
 * cooldown background and turns-left label while it recharges, and keyboard control hints. Bind
 * hooks the skill's activated, deactivated and cooldown-ended events plus the dungeon-turn event
 * from the game event service. Each of those handlers calls RefreshContent, which rebuilds every
 * visual from the skill's current state rather than tracking changes. Unbind removes the same
 * subscriptions, so Bind and Unbind are meant to be paired. A click asks the hero to activate the
 * skill at the stored slot index.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

public class ActiveSkillItem : SkillItem
{
    [SerializeField]
    private AgeModifierSector activitySector;

    [SerializeField]
    private AgeTransform cooldownBackground;

    [SerializeField]
    private AgeModifier cooldownEndModifier;

    [SerializeField]
    private AgePrimitiveLabel cooldownTurnsLeftLabel;

    [SerializeField]
    private AgeTransform controlIcon1;

    [SerializeField]
    private AgeTransform controlIcon2;

    /// <summary>
    /// Slot of this skill on the hero. It is passed to Hero.ActivateActiveSkill, and it picks the
    /// hint icon: 0 shows controlIcon1, 1 shows controlIcon2, and any other value shows neither.
    /// </summary>
    private int index;

    private AGESelectable selectable;

    private IInputService inputService;

    protected override void Awake()
    {
        base.Awake();
        this.selectable = this.GetComponent<AGESelectable>();
        this.inputService = Services.GetService<IInputService>();
    }

    public void Bind(Hero hero, ActiveSkill activeSkill, int index, bool registerSelectable = false)
    {
        // Detaches from the previously bound skill before base.Bind replaces this.skill, so a
        // reused item stops reacting to the old skill's events.
        if (this.skill is ActiveSkill)
        {
            ((ActiveSkill)this.skill).OnActivated -= this.OnSkillActivated;
            ((ActiveSkill)this.skill).OnDeactivated -= this.OnSkillDeactivated;
            ((ActiveSkill)this.skill).OnCooldownEnded -= this.OnSkillCooldownEnded;
        }

        base.Bind(hero, activeSkill);
        this.index = index;

        activeSkill.OnActivated += new ActiveSkill.ActivatedEventHandler(this.OnSkillActivated);
        activeSkill.OnDeactivated += new ActiveSkill.DeactivatedEventHandler(this.OnSkillDeactivated);
        activeSkill.OnCooldownEnded += new ActiveSkill.CooldownEndedEventHandler(this.OnSkillCooldownEnded);

        IGameEventService gameEventService = Services.GetService<IGameEventService>();
        // Removing before adding leaves exactly one turn subscription however often Bind is called
        // on the same item. Removing a handler that was never added does nothing for C# events.
        gameEventService.OnDungeonTurnChanged -= new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);
        gameEventService.OnDungeonTurnChanged += new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);

        // Registers only when the caller asks and the selectable is not already selected.
        if (registerSelectable && this.selectable != null && !this.selectable.IsSelected)
        {
            this.selectable.Register();
        }
    }

    public override void Unbind()
    {
        // A failed cast yields null here, so only the turn subscription is removed when the bound
        // skill is not an ActiveSkill.
        ActiveSkill activeSkill = this.skill as ActiveSkill;
        if (activeSkill != null)
        {
            activeSkill.OnActivated -= this.OnSkillActivated;
            activeSkill.OnDeactivated -= this.OnSkillDeactivated;
            activeSkill.OnCooldownEnded -= this.OnSkillCooldownEnded;
        }

        base.Unbind();

        IGameEventService gameEventService = Services.GetService<IGameEventService>();
        gameEventService.OnDungeonTurnChanged -= new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // True when either control icon is unassigned. The live control scheme is not consulted
        // for this flag.
        bool isGamepadActive = this.controlIcon1 == null || this.controlIcon2 == null;
        ActiveSkill activeSkill = (ActiveSkill)this.skill;
        Dungeon dungeon = SingletonManager.Get<Dungeon>();

        if (activeSkill.IsActivated)
        {
            // The sector is reset and restarted from the elapsed time, so a refresh in the middle
            // of an activation resumes the sweep instead of starting it full.
            if (this.activitySector.IsStarted())
            {
                this.activitySector.Reset();
            }

            // Example: Config.Duration 10 s and activation 4 s ago give a Duration of 6 s and a
            // StartMinAngle of 4 × 36 = 144°, which continues a full 360° sweep spread over 10 s.
            this.activitySector.Duration = activeSkill.Config.Duration - (Time.time - activeSkill.LastActivityStartTime);
            this.activitySector.StartMinAngle = (Time.time - activeSkill.LastActivityStartTime) * (360.0f / activeSkill.Config.Duration);
            this.activitySector.StartAnimation();
            this.activitySector.AgeTransform.Visible = true;
        }
        else
        {
            this.activitySector.Reset();
            this.activitySector.AgeTransform.Visible = false;
        }

        // Ready case: the hero has no crystal, and the skill is either running or its cooldown has
        // passed. With LastActivityTurn 5 and CooldownTurnsCount 3, it is ready from turn 8. The
        // button is disabled only while the skill runs.
        if (!this.hero.HasCrystal &&
            (activeSkill.IsActivated || dungeon.Turn >= activeSkill.LastActivityTurn + activeSkill.Config.CooldownTurnsCount))
        {
            this.cooldownBackground.Visible = false;
            this.cooldownTurnsLeftLabel.Text = string.Empty;
            this.GetComponent<AgeTransform>().Enable = !activeSkill.IsActivated;
        }
        else
        {
            // Reached when the hero has a crystal or the skill is still cooling down. The
            // background shows unless the skill is running, and the button is disabled.
            this.cooldownBackground.Visible = !activeSkill.IsActivated;

            if (this.hero.HasCrystal)
            {
                this.cooldownTurnsLeftLabel.Text = string.Empty;
            }
            else
            {
                // The localized format's $CooldownTurnsLeftValue placeholder is replaced with the
                // skill's remaining turns.
                this.cooldownTurnsLeftLabel.Text = AgeLocalizer.Instance.LocalizeString("%SkillCooldownValueFormat").Replace("$CooldownTurnsLeftValue", activeSkill.GetRemainingTurns().ToString());
            }

            this.GetComponent<AgeTransform>().Enable = false;
        }

        // When either icon is missing, this overrides both branches above and leaves the item
        // enabled.
        if (isGamepadActive)
        {
            this.GetComponent<AgeTransform>().Enable = true;
        }

        if (!isGamepadActive)
        {
            IInputService inputService = Services.GetService<IInputService>();
            // Hints appear only under the keyboard-and-mouse scheme, one per slot.
            this.controlIcon1.Visible = inputService.CurrentControlScheme == ControlScheme.KeyboardMouse && this.index == 0;
            this.controlIcon2.Visible = inputService.CurrentControlScheme == ControlScheme.KeyboardMouse && this.index == 1;
        }
    }

    private void OnSkillActivated()
    {
        this.RefreshContent();

        // Starts both icons' modifiers in keyboard-and-mouse mode, and logs each missing icon
        // separately.
        if (this.inputService.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            if (this.controlIcon1 != null)
            {
                this.controlIcon1.StartAllModifiers();
            }
            else
            {
                Diagnostics.LogError("{0} > ActiveSkillItem.OnSkillActivated: controlIcon1 is null!", this.GetScenePath());
            }

            if (this.controlIcon2 != null)
            {
                this.controlIcon2.StartAllModifiers();
            }
            else
            {
                Diagnostics.LogError("{0} > ActiveSkillItem.OnSkillActivated: controlIcon2 is null!", this.GetScenePath());
            }
        }
    }

    private void OnSkillDeactivated()
    {
        this.RefreshContent();
    }

    private void OnSkillCooldownEnded()
    {
        this.RefreshContent();

        if (this.cooldownEndModifier != null)
        {
            // Runs after the refresh, so the end-of-cooldown animation plays on the already
            // updated visuals.
            this.cooldownEndModifier.StartAnimation();
        }
        else
        {
            Diagnostics.LogError("{0} > ActiveSkillItem.OnSkillCooldownEnded: cooldownEndModifier is null!", this.GetScenePath());
        }
    }

    private void OnDungeonTurnChanged()
    {
        this.RefreshContent();
    }

    private void OnClick()
    {
        // Refreshes right after the activation request, whether or not an activation event
        // follows.
        this.hero.ActivateActiveSkill(this.index);
        this.RefreshContent();
    }
}
