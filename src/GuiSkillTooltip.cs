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

    private Skill skillContext;

	public override StaticString InternalName { get { return "Skill"; } protected set { } }

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.skillContext = (base.context as Skill);

        GuiElement guiElement;
        if (!this.GuiService.GuiPanelHelper.TryGetGuiElement(this.skillContext.Config.BaseName, out guiElement))
        {
            this.titleLabel.Text = ("Missing GuiElement: " + this.skillContext.Config.BaseName); 
            this.Hide(true);
            yield break;
        }
        
		this.AgeTransform.Height = (float)this.AgeTransform.VerticalMargin;
		this.RefreshTitle(guiElement);
		this.RefreshEffectsList();
		this.RefreshDuration();
		this.RefreshCoolDown();
        this.RefreshDescription(guiElement);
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

	private List<string> GetEffectListFromSim(SimulationObject skillSimObj, SimulationDescriptor simDesc, string forcedPath = null)
	{
		List<string> list = new List<string>();
		Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
		using (IEnumerator<SimulationModifierDescriptor> enumerator = ((IEnumerable<SimulationModifierDescriptor>)simDesc.SimulationModifierDescriptors).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SimulationModifierDescriptor simulationModifierDescriptor = enumerator.Current;
				float num = simulationModifierDescriptor.ComputeValue(skillSimObj, skillSimObj, SimulationPropertyRefreshContext.GetContext(-1));
				if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage)
				{
					num = GenericUtilities.RoundHalfAwayFromZero(100f * num);
				}
                string text = simulationModifierDescriptor.TargetPropertyName + "_" + simulationModifierDescriptor.Path;
				if (dictionary.ContainsKey(text))
				{
					Diagnostics.LogError("Tooltip value already present: key=" + text + ", value=" + num, new object[0]);
				}
				else
				{
					dictionary.Add(text, num);
				}
			}
		}
        foreach (SimulationModifierDescriptor current in simDesc.SimulationModifierDescriptors)
        {
            string text2 = AgeLocalizer.Instance.LocalizeStringDefaults("%Skill_Effect_" + current.TargetPropertyName + "_" + current.Operation);
            if (string.IsNullOrEmpty(text2))
            {
                continue;
            }
            string text3 = AgeLocalizer.Instance.LocalizeString("%Skill_Effect_On_" + (forcedPath ?? current.Path.ToString()));
            text3 = text3.Replace("$ModEffect", text2);
            while (text3.Contains("$Value_"))
            {
                int num2 = text3.IndexOf("$Value_");
                int num3 = text3.IndexOf(' ', num2);
                if (num3 == -1)
                {
                    num3 = text3.IndexOf(')', num2);
                }
                string text4 = (num3 <= -1) ? text3.Substring(num2) : text3.Substring(num2, num3 - num2);
                string key = text4.Replace("$Value_", string.Empty) + "_" + current.Path;
                if (dictionary.ContainsKey(key))
                {
                    float num4 = dictionary[key];
                    text3 = text3.Replace(text4, num4.ToString());
                }
                else
                {
                    Diagnostics.LogError("GuiSkillTooltip.GetEffectListFromSim: unable to find value for key \"" + key + "\"", new object[0]);
                    break;
                }
            }
            string text5 = current.TargetPropertyName + "_" + current.Path;
            if (dictionary.ContainsKey(text5))
            {
                float num5 = dictionary[text5];
                string text6 = num5.ToString();
                SimulationModifierDescriptor.ModifierOperation operation = current.Operation;
                if (operation != SimulationModifierDescriptor.ModifierOperation.Additive)
                {
                    if (operation == SimulationModifierDescriptor.ModifierOperation.MultiplyByPercentage)
                    {
                        text6 = ((num5 <= 0f) ? string.Empty : "+") + text6;
                    }
                }
                else
                {
                    text6 = ((num5 <= 0f) ? string.Empty : "+") + text6;
                }
                text3 = text3.Replace("$Value", text6);
            }
            else
            {
                Diagnostics.LogError("GuiSkillTooltip.GetEffectListFromSim: unable to find value for key \"" + text5 + "\"", new object[0]);
            }
            list.Add(text3);
        }
        if (!string.IsNullOrEmpty(this.skillContext.Config.AdditionalLocalizationKey))
        {
            list.Add(AgeTooltip.ParseEffectString(this.skillContext.Config.AdditionalLocalizationKey, skillSimObj));
        }
		return list;
	}

	private void RefreshTitle(GuiElement guiElement)
	{
		this.titleLabel.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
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
		List<string> list = new List<string>();
		SimulationObject simObj = this.skillContext.GetSimObj();
		if (this.skillContext.OwnerSimDesc != null)
		{
			list.AddRange(this.GetEffectListFromSim(simObj, this.skillContext.OwnerSimDesc, null));
		}
		if (this.skillContext.TargetSimDesc != null)
		{
			list.AddRange(this.GetEffectListFromSim(simObj, this.skillContext.TargetSimDesc, "Target"));
		}
		this.effectsContainer.Height = 0f;
		this.effectsContainer.ReserveChildren(list.Count, this.effectPrefab, "Effect");
		this.effectsContainer.RefreshChildrenIList<string>(list, new AgeTransform.RefreshTableItem<string>(this.RefreshEffect), true, false);
		this.effectsContainer.Height = this.effectsContainer.Height - this.effectsContainer.VerticalSpacing + (float)this.effectsContainer.VerticalMargin;
		this.effectsContainer.Y = this.AgeTransform.Height;
		this.AgeTransform.Height += this.effectsContainer.Height + this.AgeTransform.VerticalSpacing;
	}

	private void RefreshDuration()
	{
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
        this.descriptionLabel.ForceText(AgeLocalizer.Instance.LocalizeString(guiElement.Description));
		this.descriptionContainer.Height = this.descriptionLabel.AgeTransform.Height + this.descriptionLabel.AgeTransform.PixelMarginTop + this.descriptionLabel.AgeTransform.PixelMarginBottom;
		this.descriptionContainer.Y = this.AgeTransform.Height;
		this.AgeTransform.Height += this.descriptionContainer.Height + this.AgeTransform.VerticalSpacing;
	}
	private void RefreshEffect(AgeTransform tableItem, string effectDescription, int index)
	{
		SkillEffectItem component = tableItem.GetComponent<SkillEffectItem>();
		component.RefreshContent(effectDescription);
		tableItem.Y = this.effectsContainer.Height;
		this.effectsContainer.Height += tableItem.Height + this.effectsContainer.VerticalSpacing;
	}
}
