/*
 * Popup describing a stele: its localized type, a default description, a turns-left count read
 * from its health, and effect lines built from its simulation descriptor. Bind sets the stele and
 * hooks its death so the panel hides when it dies. OnShow builds the effect rows, grows the panel
 * to fit them and listens for dungeon turn changes to refresh the labels. OnHide stops listening
 * and releases the stele. On touch control, showing also closes the room popups collected in Awake
 * and focuses the camera on the stele's room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class StelePanel : PopupMenuPanel
{
	/// <summary>
	/// The setter moves the death handler from the old stele to the new one, so the panel listens
	/// to at most one stele and assigning null only unhooks.
	/// </summary>
	private Stele Stele
	{
		get
		{
			return this.stele;
		}
		set
		{
			if (this.stele != null)
			{
				this.Stele.HealthCpnt.OnDeath -= this.OnSteleDeath;
			}
			this.stele = value;
			if (this.stele != null)
			{
				this.Stele.HealthCpnt.OnDeath += this.OnSteleDeath;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.inputService = Services.GetService<IInputService>();
		this.gameCameraService = Services.GetService<IGameCameraService>();
		if (this.inputService.CurrentControlScheme == ControlScheme.Tactile)
		{
			this.popupMenuPanelRoomCpts = UnityEngine.Object.FindObjectsOfType<PopupMenuPanelRoom>();
		}
	}

	public void Bind(Stele stele)
	{
		this.Stele = stele;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.Stele == null)
		{
			Diagnostics.LogError("StelePanel: Stele is null", new object[0]);
			return;
		}
		if (this.Stele.TypeEventConfig == null)
		{
			Diagnostics.LogError("StelePanel: TypeEventConfig is null", new object[0]);
			return;
		}
		if (this.Stele.TypeEventConfig.Name == null)
		{
			Diagnostics.LogError("StelePanel: Name is null", new object[0]);
			return;
		}
		this.typeLabel.Text = AgeLocalizer.Instance.LocalizeString("%Stele_" + this.Stele.TypeEventConfig.Name);
		this.descriptionLabel.Text = AgeLocalizer.Instance.LocalizeString("%Stele_Description_Default");
		// The stele's current health replaces $Value in the localized turns-left format.
		this.turnsLeftLabel.Text = AgeLocalizer.Instance.LocalizeString("%SteleTurnLeftValueFormat").Replace("$Value", this.Stele.HealthCpnt.GetHealth().ToString());
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.gameEventManager.OnDungeonTurnChanged += new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);
		List<string> effectStrs = new List<string>();
		SimulationObject skillSimObj = this.Stele.GetSimObj();
		if (this.Stele.SimDesc != null)
		{
			effectStrs.AddRange(this.GetEffectListFromSim(skillSimObj, this.Stele.SimDesc, null));
		}
		// Reset to zero because RefreshEffect places each row at the running height and then adds
		// to it.
		this.effectsContainer.Height = 0f;
		this.effectsContainer.ReserveChildren(effectStrs.Count, this.steleEffectPfb, "Effect");
		this.effectsContainer.RefreshChildrenIList(effectStrs, new AgeTransform.RefreshTableItem<string>(this.RefreshEffect), true, false);
		// initalHeight is saved in OnLoad, so the panel grows by exactly the stacked rows. For
		// example, 120 plus two rows of 30 with spacing 5 gives 190.
		base.AgeTransform.Height = this.initalHeight + this.effectsContainer.Height;
		if (this.popupMenuPanelRoomCpts != null)
		{
			for (int i = 0; i < this.popupMenuPanelRoomCpts.Length; i++)
			{
				this.popupMenuPanelRoomCpts[i].ClosePanel();
			}
		}
		if (this.inputService.CurrentControlScheme == ControlScheme.Tactile)
		{
			this.gameCameraService.Focus(this.Stele.RoomElement.ParentRoom.CenterPosition, LerpType.EaseInEaseOut, -1f);
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		this.gameEventManager.OnDungeonTurnChanged -= new DungeonTurnChangedEventHandler(this.OnDungeonTurnChanged);
		this.Stele = null;
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		this.initalHeight = base.AgeTransform.Height;
		return base.OnLoad();
	}

	private void OnDungeonTurnChanged()
	{
		this.RefreshContent();
	}

	private void OnCloseButtonClick()
	{
		base.Hide(false);
	}

	private void OnSteleDeath(ulong attackerOwnerPlayerID = 0UL)
	{
		base.Hide(false);
	}

	/// <summary>
	/// Builds one line per modifier that has localized text for its target property and operation.
	/// The first pass computes every modifier's value against the stele's own object and keys it by
	/// target property, "_" and path, so any line can quote a sibling's value. The second pass
	/// fills the templates. A non-null forcedPath replaces the path only when choosing the
	/// "%Skill_Effect_On_" template.
	/// </summary>
	private List<string> GetEffectListFromSim(SimulationObject steleSimObj, SimulationDescriptor simDesc, string forcedPath = null)
	{
		List<string> effectStrs = new List<string>();
		Dictionary<StaticString, float> valuesByKey = new Dictionary<StaticString, float>();
		foreach (SimulationModifierDescriptor simulationModifierDescriptor in simDesc.SimulationModifierDescriptors)
		{
			float modifierValue = simulationModifierDescriptor.ComputeValue(steleSimObj, steleSimObj, SimulationPropertyRefreshContext.GetContext(-1));
			if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.RelativeAdd)
			{
				// Relative adds become rounded percentages. For example, -0.125 gives -12.5, which
				// rounds away from zero to -13.
				modifierValue = GenericUtilities.RoundHalfAwayFromZero(100f * modifierValue);
			}
			// Dictionary.Add throws if two modifiers share the same target property and path.
			valuesByKey.Add(simulationModifierDescriptor.TargetPropertyName + "_" + simulationModifierDescriptor.Path, modifierValue);
		}
		foreach (SimulationModifierDescriptor modifierDescriptor in simDesc.SimulationModifierDescriptors)
		{
			string effectText = AgeLocalizer.Instance.LocalizeStringDefaults("%Skill_Effect_" + modifierDescriptor.TargetPropertyName + "_" + modifierDescriptor.Operation, null);
			if (!string.IsNullOrEmpty(effectText))
			{
				string effectStr = AgeLocalizer.Instance.LocalizeString("%Skill_Effect_On_" + ((forcedPath != null) ? forcedPath : modifierDescriptor.Path.ToString()));
				effectStr = effectStr.Replace("$ModEffect", effectText);
				// Each $Value_X placeholder runs to the next space or the end of the string. The
				// key is X plus "_" plus this modifier's path, so "$Value_Damage" with path P
				// reads "Damage_P". The lookup throws when no modifier has that key.
				while (effectStr.Contains("$Value_"))
				{
					int placeholderIndex = effectStr.IndexOf("$Value_");
					int placeholderEnd = effectStr.IndexOf(' ', placeholderIndex);
					string placeholder;
					if (placeholderEnd > -1)
					{
						placeholder = effectStr.Substring(placeholderIndex, placeholderEnd - placeholderIndex);
					}
					else
					{
						placeholder = effectStr.Substring(placeholderIndex);
					}
					string key = placeholder.Replace("$Value_", string.Empty) + "_" + modifierDescriptor.Path;
					float placeholderValue = valuesByKey[key];
					effectStr = effectStr.Replace(placeholder, placeholderValue.ToString());
				}
				float modifierValue = valuesByKey[modifierDescriptor.TargetPropertyName + "_" + modifierDescriptor.Path];
				string valueStr = modifierValue.ToString();
				SimulationModifierDescriptor.ModifierOperation operation = modifierDescriptor.Operation;
				// Only Add and RelativeAdd get a plus sign on positive values, so 5 shows as +5
				// while zero and negatives stay unsigned. $Value is replaced only after every
				// $Value_ placeholder is gone, so it cannot clip them.
				if (operation == SimulationModifierDescriptor.ModifierOperation.Add || operation == SimulationModifierDescriptor.ModifierOperation.RelativeAdd)
				{
					valueStr = ((modifierValue > 0f) ? "+" : string.Empty) + valueStr;
				}
				effectStr = effectStr.Replace("$Value", valueStr);
				effectStrs.Add(effectStr);
			}
		}
		return effectStrs;
	}

	/// <summary>
	/// Stacks rows top to bottom: each row is placed at the container's running height, which then
	/// grows by the row's height plus the vertical spacing.
	/// </summary>
	private void RefreshEffect(AgeTransform tableItem, string effectStr, int index)
	{
		tableItem.GetComponent<SkillEffectItem>().RefreshContent(effectStr);
		tableItem.Y = this.effectsContainer.Height;
		this.effectsContainer.Height += tableItem.Height + this.effectsContainer.VerticalSpacing;
	}

	[SerializeField]
	private AgePrimitiveLabel typeLabel;

	[SerializeField]
	private AgePrimitiveLabel turnsLeftLabel;

	[SerializeField]
	private AgePrimitiveLabel descriptionLabel;

	[SerializeField]
	private AgeTransform effectsContainer;

	[SerializeField]
	private Transform steleEffectPfb;

	private Stele stele;

	private float initalHeight;

	private PopupMenuPanelRoom[] popupMenuPanelRoomCpts;

	private IInputService inputService;

	private IGameCameraService gameCameraService;
}
