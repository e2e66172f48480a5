using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class StelePanel : PopupMenuPanel
{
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
		this.effectsContainer.Height = 0f;
		this.effectsContainer.ReserveChildren(effectStrs.Count, this.steleEffectPfb, "Effect");
		this.effectsContainer.RefreshChildrenIList(effectStrs, new AgeTransform.RefreshTableItem<string>(this.RefreshEffect), true, false);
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

	private List<string> GetEffectListFromSim(SimulationObject steleSimObj, SimulationDescriptor simDesc, string forcedPath = null)
	{
		List<string> list = new List<string>();
		Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
		foreach (SimulationModifierDescriptor simulationModifierDescriptor in simDesc.SimulationModifierDescriptors)
		{
			float num = simulationModifierDescriptor.ComputeValue(steleSimObj, steleSimObj, SimulationPropertyRefreshContext.GetContext(-1));
			if (simulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.RelativeAdd)
			{
				num = GenericUtilities.RoundHalfAwayFromZero(100f * num);
			}
			dictionary.Add(simulationModifierDescriptor.TargetPropertyName + "_" + simulationModifierDescriptor.Path, num);
		}
		foreach (SimulationModifierDescriptor simulationModifierDescriptor2 in simDesc.SimulationModifierDescriptors)
		{
			string text = AgeLocalizer.Instance.LocalizeStringDefaults("%Skill_Effect_" + simulationModifierDescriptor2.TargetPropertyName + "_" + simulationModifierDescriptor2.Operation, null);
			if (!string.IsNullOrEmpty(text))
			{
				string text2 = AgeLocalizer.Instance.LocalizeString("%Skill_Effect_On_" + ((forcedPath != null) ? forcedPath : simulationModifierDescriptor2.Path.ToString()));
				text2 = text2.Replace("$ModEffect", text);
				while (text2.Contains("$Value_"))
				{
					int num2 = text2.IndexOf("$Value_");
					int num3 = text2.IndexOf(' ', num2);
					string text3;
					if (num3 > -1)
					{
						text3 = text2.Substring(num2, num3 - num2);
					}
					else
					{
						text3 = text2.Substring(num2);
					}
					string key = text3.Replace("$Value_", string.Empty) + "_" + simulationModifierDescriptor2.Path;
					float num4 = dictionary[key];
					text2 = text2.Replace(text3, num4.ToString());
				}
				float num = dictionary[simulationModifierDescriptor2.TargetPropertyName + "_" + simulationModifierDescriptor2.Path];
				string text4 = num.ToString();
				SimulationModifierDescriptor.ModifierOperation operation = simulationModifierDescriptor2.Operation;
				if (operation == SimulationModifierDescriptor.ModifierOperation.Add || operation == SimulationModifierDescriptor.ModifierOperation.RelativeAdd)
				{
					text4 = ((num > 0f) ? "+" : string.Empty) + text4;
				}
				text2 = text2.Replace("$Value", text4);
				list.Add(text2);
			}
		}
		return list;
	}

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
