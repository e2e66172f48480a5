/*
 * Builds a skill tooltip as a vertical stack of sections: title, effect lines, optional duration,
 * optional cooldown and description. OnShow resolves the skill's GUI element, then calls the
 * Refresh methods in that order. Each method places its container at the panel's running height,
 * then adds its own height plus vertical spacing, so the call order is the order on screen. Effect
 * lines come from GetEffectListFromSim, which evaluates the skill's modifier descriptors against
 * its simulation object and fills localized templates with the computed values.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiSkillTooltip : GuiPanelFeature
{
	[SerializeField]
	private AgePrimitiveLabel titleLabel;

	[SerializeField]
	private AgeTransform titleContainer;

	[SerializeField]
	private AgeTransform effectsContainer;

	[SerializeField]
	private Transform effectPrefab;

	[SerializeField]
	private AgePrimitiveLabel descriptionLabel;

	[SerializeField]
	private AgeTransform descriptionContainer;

	[SerializeField]
	private AgePrimitiveLabel durationLabel;

	[SerializeField]
	private AgeTransform durationContainer;

	[SerializeField]
	private AgePrimitiveLabel cooldownLabel;

	[SerializeField]
	private AgeTransform cooldownContainer;

    /// <summary>
    /// Skill set from the panel context in OnShow and read by every Refresh method; cleared in
    /// OnHide.
    /// </summary>
    private Skill skillContext;

	public override StaticString InternalName { get { return "Skill"; } protected set { } }

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.skillContext = (base.context as Skill);

        GuiElement guiElement;
        // Without a GUI element there is no title or description to show. The title shows the
        // missing key, and the panel hides itself instantly and exits before base.OnShow.
        if (!this.GuiService.GuiPanelHelper.TryGetGuiElement(this.skillContext.Config.BaseName, out guiElement))
        {
            this.titleLabel.Text = ("Missing GuiElement: " + this.skillContext.Config.BaseName); 
            this.Hide(true);
            yield break;
        }
        
		// Height starts at the top margin and serves as the running Y cursor for the sections.
		this.AgeTransform.Height = (float)this.AgeTransform.VerticalMargin;
		this.RefreshTitle(guiElement);
		this.RefreshEffectsList();
		this.RefreshDuration();
		this.RefreshCoolDown();
        this.RefreshDescription(guiElement);
		// Removes the spacing added after the last section and adds the bottom margin. For
		// example, with margin 10, spacing 4, title 20, effects 30 and description 40, the cursor
		// goes 10, 34, 68, 112 and ends at 112 - 4 + 10 = 118.
		this.AgeTransform.Height = this.AgeTransform.Height - this.AgeTransform.VerticalSpacing + (float)this.AgeTransform.VerticalMargin;
        yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.skillContext = null;
		yield return base.OnHide(instant);
		yield break;
	}

	/// <summary>
	/// Returns one localized line per modifier descriptor that has an effect template, plus the
	/// skill's additional localization line when one is configured. When forcedPath is given, it
	/// replaces the descriptor path only in the template key; value keys still use the descriptor's
	/// own path.
	/// </summary>
	private List<string> GetEffectListFromSim(SimulationObject skillSimObj, SimulationDescriptor simDesc, string forcedPath = null)
	{
		List<string> effects = new List<string>();
		Dictionary<StaticString, float> modifierValues = new Dictionary<StaticString, float>();
		// First pass: evaluate every modifier against the skill's own simulation object and index
		// the values by target property name joined with path.
		using (IEnumerator<SimulationModifierDescriptor> enumerator = ((IEnumerable<SimulationModifierDescriptor>)simDesc.SimulationModifierDescriptors).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SimulationModifierDescriptor simulationModifierDescriptor = enumerator.Current;
				float modifierValue = simulationModifierDescriptor.ComputeValue(skillSimObj, skillSimObj, SimulationPropertyRefreshContext.GetContext(-1));
				if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage)
				{
					// Percentage modifiers are shown as whole percents; for example, 0.255 becomes
					// 25.5, which rounds to 26.
					modifierValue = GenericUtilities.RoundHalfAwayFromZero(100f * modifierValue);
				}
                string modifierKey = simulationModifierDescriptor.TargetPropertyName + "_" + simulationModifierDescriptor.Path;
				// Two modifiers with the same target and path collide; the first value is kept and
				// the duplicate is only logged.
				if (modifierValues.ContainsKey(modifierKey))
				{
					Diagnostics.LogError("Tooltip value already present: key=" + modifierKey + ", value=" + modifierValue, new object[0]);
				}
				else
				{
					modifierValues.Add(modifierKey, modifierValue);
				}
			}
		}
        foreach (SimulationModifierDescriptor modifierDescriptor in simDesc.SimulationModifierDescriptors)
        {
            // Second pass. A modifier whose target and operation have no effect text yields no
            // line at all.
            string modEffect = AgeLocalizer.Instance.LocalizeStringDefaults("%Skill_Effect_" + modifierDescriptor.TargetPropertyName + "_" + modifierDescriptor.Operation);
            if (string.IsNullOrEmpty(modEffect))
            {
                continue;
            }
            string effectText = AgeLocalizer.Instance.LocalizeString("%Skill_Effect_On_" + (forcedPath ?? modifierDescriptor.Path.ToString()));
            effectText = effectText.Replace("$ModEffect", modEffect);
            // Each $Value_X token ends at the next space, otherwise at the next ')', otherwise at
            // the end of the text. It is replaced by the value stored under X joined to the
            // descriptor path, so '$Value_Foo)' with path P looks up 'Foo_P'. Replace swaps every
            // occurrence of that token at once.
            while (effectText.Contains("$Value_"))
            {
                int tokenStart = effectText.IndexOf("$Value_");
                int tokenEnd = effectText.IndexOf(' ', tokenStart);
                if (tokenEnd == -1)
                {
                    tokenEnd = effectText.IndexOf(')', tokenStart);
                }
                string valueToken = (tokenEnd <= -1) ? effectText.Substring(tokenStart) : effectText.Substring(tokenStart, tokenEnd - tokenStart);
                string key = valueToken.Replace("$Value_", string.Empty) + "_" + modifierDescriptor.Path;
                if (modifierValues.ContainsKey(key))
                {
                    float tokenValue = modifierValues[key];
                    effectText = effectText.Replace(valueToken, tokenValue.ToString());
                }
                else
                {
                    // Breaking out on a missing key is required, because the token would stay in
                    // the text and the loop would never end.
                    Diagnostics.LogError("GuiSkillTooltip.GetEffectListFromSim: unable to find value for key \"" + key + "\"", new object[0]);
                    break;
                }
            }
            // Next, the plain $Value placeholder gets this modifier's own value. Additive and
            // percentage values above zero get a leading '+', zero and negative values stay
            // unsigned, and other operations show the bare number.
            string effectKey = modifierDescriptor.TargetPropertyName + "_" + modifierDescriptor.Path;
            if (modifierValues.ContainsKey(effectKey))
            {
                float effectValue = modifierValues[effectKey];
                string valueText = effectValue.ToString();
                SimulationModifierDescriptor.ModifierOperation operation = modifierDescriptor.Operation;
                if (operation != SimulationModifierDescriptor.ModifierOperation.Additive)
                {
                    if (operation == SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage)
                    {
                        valueText = ((effectValue <= 0f) ? string.Empty : "+") + valueText;
                    }
                }
                else
                {
                    valueText = ((effectValue <= 0f) ? string.Empty : "+") + valueText;
                }
                effectText = effectText.Replace("$Value", valueText);
            }
            else
            {
                // The line is still added when its value is missing.
                Diagnostics.LogError("GuiSkillTooltip.GetEffectListFromSim: unable to find value for key \"" + effectKey + "\"", new object[0]);
            }
            effects.Add(effectText);
        }
        // The additional key is parsed against the skill's simulation object and appended to this
        // call's list, so it follows each descriptor set that gets processed.
        if (!string.IsNullOrEmpty(this.skillContext.Config.AdditionalLocalizationKey))
        {
            effects.Add(AgeTooltip.ParseEffectString(this.skillContext.Config.AdditionalLocalizationKey, skillSimObj));
        }
		return effects;
	}

	private void RefreshTitle(GuiElement guiElement)
	{
		this.titleLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
		// Levels above 1 are appended to the localized title, separated by a space, e.g. ' 3' for
		// level 3.
		if (this.skillContext.Config.Level > 1)
		{
			AgePrimitiveLabel agePrimitiveLabel = this.titleLabel;
			agePrimitiveLabel.Text = agePrimitiveLabel.Text + " " + this.skillContext.Config.Level.ToString();
		}
		this.titleContainer.Y = this.AgeTransform.Height;
		this.AgeTransform.Height += this.titleContainer.Height + this.AgeTransform.VerticalSpacing;
	}

	private void RefreshEffectsList()
	{
		List<string> effects = new List<string>();
		SimulationObject simObj = this.skillContext.GetSimObj();
		// Owner effects come first and use each descriptor's own path for the template key; target
		// effects force the 'Target' template key.
		if (this.skillContext.OwnerSimDesc != null)
		{
			effects.AddRange(this.GetEffectListFromSim(simObj, this.skillContext.OwnerSimDesc, null));
		}
		if (this.skillContext.TargetSimDesc != null)
		{
			effects.AddRange(this.GetEffectListFromSim(simObj, this.skillContext.TargetSimDesc, "Target"));
		}
		// The container height is reset because RefreshEffect stacks each line at the current
		// height and then grows it. After the refresh, the trailing spacing is swapped for the
		// container's margin.
		this.effectsContainer.Height = 0f;
		this.effectsContainer.ReserveChildren(effects.Count, this.effectPrefab, "Effect");
		this.effectsContainer.RefreshChildrenIList<string>(effects, new AgeTransform.RefreshTableItem<string>(this.RefreshEffect), true, false);
		this.effectsContainer.Height = this.effectsContainer.Height - this.effectsContainer.VerticalSpacing + (float)this.effectsContainer.VerticalMargin;
		this.effectsContainer.Y = this.AgeTransform.Height;
		this.AgeTransform.Height += this.effectsContainer.Height + this.AgeTransform.VerticalSpacing;
	}

	private void RefreshDuration()
	{
		// A zero or negative duration hides the section and adds no height, so the later sections
		// move up.
		if (this.skillContext.Config.Duration > 0f)
		{
			this.durationLabel.Text = AgeLocalizer.Instance.LocalizeString("%DurationFormat").Replace("$Value", this.skillContext.Config.Duration.ToString());
			this.durationContainer.Visible = true;
			this.durationContainer.Y = this.AgeTransform.Height;
			this.AgeTransform.Height += this.durationContainer.Height + this.AgeTransform.VerticalSpacing;
		}
		else
		{
			this.durationContainer.Visible = false;
		}
	}

	private void RefreshCoolDown()
	{
		// Cooldown follows the same rule: only a positive turn count shows the section and
		// advances the cursor.
		if (this.skillContext.Config.CooldownTurnsCount > 0)
		{
			this.cooldownLabel.Text = AgeLocalizer.Instance.LocalizeString("%TurnCount").Replace("$Turn", this.skillContext.Config.CooldownTurnsCount.ToString());
			this.cooldownContainer.Visible = true;
			this.cooldownContainer.Y = this.AgeTransform.Height;
			this.AgeTransform.Height += this.cooldownContainer.Height + this.AgeTransform.VerticalSpacing;
		}
		else
		{
			this.cooldownContainer.Visible = false;
		}
	}

	private void RefreshDescription(GuiElement guiElement)
	{
        // The label height is read right after ForceText, so the container height follows the new
        // text, with the label's pixel margins added around it.
        this.descriptionLabel.ForceText(AgeLocalizer.Instance.LocalizeString(guiElement.Description));
		this.descriptionContainer.Height = this.descriptionLabel.AgeTransform.Height + this.descriptionLabel.AgeTransform.PixelMarginTop + this.descriptionLabel.AgeTransform.PixelMarginBottom;
		this.descriptionContainer.Y = this.AgeTransform.Height;
		this.AgeTransform.Height += this.descriptionContainer.Height + this.AgeTransform.VerticalSpacing;
	}
	private void RefreshEffect(AgeTransform tableItem, string effectDescription, int index)
	{
		SkillEffectItem effectItem = tableItem.GetComponent<SkillEffectItem>();
		effectItem.RefreshContent(effectDescription);
		// Each line is placed at the container's current height before that height grows by the
		// line's height plus spacing.
		tableItem.Y = this.effectsContainer.Height;
		this.effectsContainer.Height += tableItem.Height + this.effectsContainer.VerticalSpacing;
	}
}
