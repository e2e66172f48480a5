using System;
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class TutorialManager : MonoBehaviour
{
	[SerializeField]
	private Transform arrow3D;

	[SerializeField]
	private AgeTransform arrow2D;

	private TutorialStepConfig[] steps;

	private int currentStepIndex = -1;

	private TutorialInteractivePanel interactivePanel;

	private HeroPanel heroPanel;

	private IGameEventService gameEventManager;

	private float panelLeftX;

	private float panelLeftY;

	public static bool IsEnable { get; private set; }

	public void TriggerTutorial()
	{
		this.TriggerTutorial(0f);
	}

	public void TriggerTutorial(float gameStartTutorialDelay)
	{
		this.StopTutorial();
		this.StartCoroutine("StartTutorialCoroutine", gameStartTutorialDelay);
	}

	public void StopTutorial()
	{
		this.StopCoroutine("StartTutorialCoroutine");
		if (!TutorialManager.IsEnable)
		{
			return;
		}

		TutorialManager.IsEnable = false;
		this.currentStepIndex = -1;
		this.interactivePanel.OnNextClicked -= this.TutorialInteractivePanel_OnNextClicked;
		this.heroPanel.OnShowDuringTutorial -= this.HeroPanel_OnShowDuringTutorial;
		this.gameEventManager.OnDoorOpenedByHero -= this.GameEventManager_OnDoorOpenedByHero;
		this.gameEventManager.OnHeroMovedToRoom -= this.GameEventManager_OnHeroMovedToRoom;
		this.gameEventManager.OnRoomPowered -= this.GameEventManager_OnRoomPowered;
		this.gameEventManager.OnBuiltModule -= this.GameEventManager_OnBuiltModule;
		this.MovePanelLeft();
		this.interactivePanel.Hide(false);
		this.arrow3D.gameObject.SetActive(false);
		this.arrow2D.Visible = false;
	}

	#region Panel position

	public void MovePanelLeft()
	{
		if (this.interactivePanel != null)
		{
			this.interactivePanel.AgeTransform.X = this.panelLeftX;
			this.interactivePanel.AgeTransform.Y = this.panelLeftY;
		}
	}

	public void MovePanelRight()
	{
		if (this.interactivePanel != null)
		{
			this.interactivePanel.AgeTransform.X = Screen.width - this.panelLeftX - this.interactivePanel.AgeTransform.Width;
			this.interactivePanel.AgeTransform.Y = this.panelLeftY;
		}
	}

	public void MovePanelCenter()
	{
		if (this.interactivePanel != null)
		{
			this.interactivePanel.AgeTransform.X = Screen.width * this.interactivePanel.PanelCenterRightPercent / 100f - this.interactivePanel.AgeTransform.Width;
			this.interactivePanel.AgeTransform.Y = Screen.height * this.interactivePanel.PanelCenterTopPercent / 100f;
		}
	}

	#endregion

	#region Steps

	private IEnumerator StartTutorialCoroutine(float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}

		this.steps = Databases.GetDatabase<TutorialStepConfig>().GetValues();
		if (this.steps == null || this.steps.Length == 0)
		{
			Diagnostics.LogWarning("TutorialManager: no tutorial step found!");
			yield break;
		}

		if (this.interactivePanel == null)
		{
			this.interactivePanel = SingletonManager.Get<TutorialInteractivePanel>(true);
			this.panelLeftX = this.interactivePanel.AgeTransform.X;
			this.panelLeftY = this.interactivePanel.AgeTransform.Y;
		}
		this.heroPanel = SingletonManager.Get<HeroPanel>(true);
		this.gameEventManager = Services.GetService<IGameEventService>();

		TutorialManager.IsEnable = true;
		this.interactivePanel.OnNextClicked += this.TutorialInteractivePanel_OnNextClicked;
		this.heroPanel.OnShowDuringTutorial += this.HeroPanel_OnShowDuringTutorial;
		this.gameEventManager.OnDoorOpenedByHero += this.GameEventManager_OnDoorOpenedByHero;
		this.gameEventManager.OnHeroMovedToRoom += this.GameEventManager_OnHeroMovedToRoom;
		this.gameEventManager.OnRoomPowered += this.GameEventManager_OnRoomPowered;
		this.gameEventManager.OnBuiltModule += this.GameEventManager_OnBuiltModule;

		this.interactivePanel.Show();
		this.DisplayStep(0);
	}

	private void DisplayStep(int stepIndex)
	{
		if (stepIndex >= this.steps.Length)
		{
			this.StopTutorial();
			return;
		}

		this.currentStepIndex = stepIndex;
		TutorialStepConfig step = this.steps[stepIndex];
		this.interactivePanel.UpdateContent(AgeLocalizer.Instance.LocalizeString(step.Text), step.Condition == TutorialCondition.NextButtonClick, stepIndex + 1, this.steps.Length);

		// Arrows: 3D over a world object, 2D over a GUI element, both found by name
		Transform target3D = TutorialManager.FindByName<Transform>(step.ArrowTarget3D);
		this.arrow3D.gameObject.SetActive(target3D != null);
		if (target3D != null)
		{
			this.arrow3D.position = target3D.position;
		}

		AgeTransform target2DTfm = TutorialManager.FindByName<AgeTransform>(step.ArrowTarget2D);
		this.arrow2D.Visible = target2DTfm != null;
		if (target2DTfm != null)
		{
			Rect targetRect = new Rect();
			target2DTfm.ComputeGlobalPosition(ref targetRect);
			this.arrow2D.X = targetRect.x + (targetRect.width - this.arrow2D.Width) / 2f;
			this.arrow2D.Y = targetRect.y - this.arrow2D.Height;
		}
	}

	private static T FindByName<T>(string targetName) where T : Component
	{
		if (!string.IsNullOrEmpty(targetName))
		{
			foreach (T candidate in UnityEngine.Object.FindObjectsOfType<T>())
			{
				if (candidate.name == targetName)
				{
					return candidate;
				}
			}
		}
		return null;
	}

	private void CompleteCondition(TutorialCondition condition)
	{
		if (TutorialManager.IsEnable && this.steps[this.currentStepIndex].Condition == condition)
		{
			this.DisplayStep(this.currentStepIndex + 1);
		}
	}

	#endregion

	#region Event handlers

	private void TutorialInteractivePanel_OnNextClicked(object sender, EventArgs e)
	{
		this.CompleteCondition(TutorialCondition.NextButtonClick);
	}

	private void HeroPanel_OnShowDuringTutorial(object sender, EventArgs e)
	{
		this.CompleteCondition(TutorialCondition.OpenHeroPanel);
	}

	private void GameEventManager_OnDoorOpenedByHero()
	{
		this.CompleteCondition(TutorialCondition.OpenDoor);
	}

	private void GameEventManager_OnHeroMovedToRoom()
	{
		this.CompleteCondition(TutorialCondition.HeroMoveToRoom);
	}

	private void GameEventManager_OnRoomPowered()
	{
		this.CompleteCondition(TutorialCondition.RoomPower);
	}

	private void GameEventManager_OnBuiltModule()
	{
		this.CompleteCondition(TutorialCondition.BuildModule);
	}

	#endregion
}
