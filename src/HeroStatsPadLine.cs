/*
 * Presents one hero as a line in a pad-driven list, where selection through AGESelectable drives
 * button refreshes and level-up takes two presses. The first press enters preview mode, reusing
 * the hover flag; the second spends the cost and leaves preview. Bind shows the line and Unbind
 * hides it. While previewing, the heal, rest, dismiss and level-up buttons are hidden and the
 * confirm and cancel groups appear, with a label saying whether the next level brings a new skill
 * or upgrades one.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;

public class HeroStatsPadLine : HeroStatsBasePanel
{
	protected AGESelectable selectable;

	[SerializeField]
	private AgeTransform levelUpConfirmGroup;

	[SerializeField]
	private AgePrimitiveLabel levelUpConfirmLabel;

	[SerializeField]
	private AgeTransform cancelGroup;

	[SerializeField]
	private AgePrimitiveLabel skillPreviewLabel;

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The line's own AGESelectable must be present; its select and unselect events drive the
		// isSelected flag and the preview mode.
		this.selectable = base.GetComponent<AGESelectable>();
		this.selectable.OnSelectEvent += new Action<AGESelectable>(this.Selectable_OnSelectEvent);
		this.selectable.OnUnselected += new Selectable.UnselectedHandler(this.Selectable_OnUnselected);
		yield break;
	}

	/// <summary>
	/// Unloading on destroy releases the panel along with the Unity object.
	/// </summary>
	protected virtual void OnDestroy()
	{
		this.Unload();
	}

	public override void Bind(Hero hero, int index, AgeTransform healButton, AgePrimitiveLabel healCostLabel, AgeTransform restButton, AgePrimitiveLabel restCostLabel, AgeTransform dismissButton, AgePrimitiveLabel dismissCostLabel, AgeTransform levelUpButton, AgePrimitiveLabel levelUpCostLabel, AgeTransform biographyButton, AgeTransform closeBiographyButton)
	{
		base.Bind(hero, index, healButton, healCostLabel, restButton, restCostLabel, dismissButton, dismissCostLabel, levelUpButton, levelUpCostLabel, biographyButton, closeBiographyButton);
		this.Show(new object[0]);
	}

	public override void Unbind()
	{
		base.Unbind();
		this.Hide(false);
	}

	/// <summary>
	/// The first press only opens the preview; a press while previewing levels up and closes the
	/// preview.
	/// </summary>
	public void OnLevelUpButtonPressed()
	{
		if (this.isMouseOverLevelUpButton)
		{
			this.BoundHero.LevelUp(true, true);
			this.OnLevelUpButtonLeave();
		}
		else
		{
			this.OnLevelUpButtonEnter();
		}
	}

	private void Selectable_OnSelectEvent(AGESelectable obj)
	{
		// Marking the line selected lets RefreshContent keep refreshing its buttons under gamepad
		// control.
		this.isSelected = true;
		this.RefreshButtons();
		if (this.isMouseOverLevelUpButton)
		{
			// Biography buttons are hidden during preview; otherwise exactly one shows, depending
			// on the stats tab's BiographyMode.
			this.biographyButton.Visible = false;
			this.closeBiographyButton.Visible = false;
		}
		else
		{
			this.biographyButton.Visible = !SingletonManager.Get<TabHeroesStatsPanel>(true).BiographyMode;
			this.closeBiographyButton.Visible = SingletonManager.Get<TabHeroesStatsPanel>(true).BiographyMode;
		}
	}

	private void Selectable_OnUnselected()
	{
		this.isSelected = false;
		// Losing selection cancels any open level-up preview.
		this.OnLevelUpButtonLeave();
	}

	public override void RefreshButtons()
	{
		base.RefreshButtons();
	}

	protected override void RefreshHealButton()
	{
		base.RefreshHealButton();
		// Enable is computed before visibility is overwritten, so it uses the base's ForbidHeal
		// visibility and the red tint for affordability; the button is then hidden during preview.
		this.healButton.Enable = (this.healButton.Visible && this.healCostLabel.TintColor != Color.red);
		this.healButton.Visible = !this.isMouseOverLevelUpButton;
	}

	protected override void RefreshCooldownRestoreButton()
	{
		base.RefreshCooldownRestoreButton();
		this.restButton.Enable = (this.restButton.Visible && this.restCostLabel.TintColor != Color.red);
		this.restButton.Visible = !this.isMouseOverLevelUpButton;
	}

	protected override void RefreshLevelUpButton()
	{
		base.RefreshLevelUpButton();
		this.levelUpButton.Enable = (this.levelUpButton.Visible && this.levelUpCostLabel.TintColor != Color.red);
		this.levelUpButton.Visible = !this.isMouseOverLevelUpButton;
		this.cancelGroup.Visible = this.isMouseOverLevelUpButton;
		this.levelUpConfirmGroup.Visible = this.isMouseOverLevelUpButton;
		// The confirm text appends the cost label's current text, which the base call has just
		// set.
		this.levelUpConfirmLabel.Text = AgeLocalizer.Instance.LocalizeString("%ConfirmLevelUp") + " " + this.levelUpCostLabel.Text + " \\7700\\#REVERT#";
		bool hasSkillPreview = false;
		StaticString skillPreviewKey = string.Empty;
		// Only the first entry of Skills is inspected, since each loop breaks after one pass.
		// Active skills are checked before passive ones, a null "lesser than" result means
		// "%NewSkill" and any other result means "%SkillLevelUp", and the key is assigned directly
		// as the label text.
		if (this.isMouseOverLevelUpButton)
		{
			HeroLevelConfig nextLevelConfig = this.BoundHero.GetNextLevelConfig();
			if (nextLevelConfig != null)
			{
				if (nextLevelConfig.HasActiveSkills)
				{
					string[] skills = nextLevelConfig.Skills;
					int i = 0;
					while (i < skills.Length)
					{
						string skillName = skills[i];
						SkillConfig skillConfig = Databases.GetDatabase<SkillConfig>(false).GetValue(skillName);
						skillConfig.Init();
						ActiveSkill activeSkill = this.BoundHero.ActiveSkillLesserThan(skillConfig);
						hasSkillPreview = true;
						skillPreviewKey = ((activeSkill == null) ? "%NewSkill" : "%SkillLevelUp");
						break;
					}
				}
				if (!hasSkillPreview && nextLevelConfig.HasPassiveSkills)
				{
					string[] skills = nextLevelConfig.Skills;
					int j = 0;
					while (j < skills.Length)
					{
						string skillName = skills[j];
						SkillConfig skillConfig = Databases.GetDatabase<SkillConfig>(false).GetValue(skillName);
						skillConfig.Init();
						PassiveSkill passiveSkill = this.BoundHero.PassiveSkillLesserThan(skillConfig);
						hasSkillPreview = true;
						skillPreviewKey = ((passiveSkill == null) ? "%NewSkill" : "%SkillLevelUp");
						break;
					}
				}
			}
		}
		this.skillPreviewLabel.AgeTransform.Visible = hasSkillPreview;
		this.skillPreviewLabel.Text = skillPreviewKey;
	}

	protected override void RefreshDismissButton()
	{
		base.RefreshDismissButton();
		this.dismissButton.Visible = !this.isMouseOverLevelUpButton;
	}

	/// <summary>
	/// Enter and leave also redraw the buttons so the preview groups swap in and out immediately.
	/// </summary>
	public override void OnLevelUpButtonEnter()
	{
		base.OnLevelUpButtonEnter();
		this.RefreshButtons();
	}

	public override void OnLevelUpButtonLeave()
	{
		base.OnLevelUpButtonLeave();
		this.RefreshButtons();
	}
}
