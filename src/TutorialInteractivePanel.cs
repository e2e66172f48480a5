/*
 * Step-by-step tutorial panel whose content is pushed in from outside through UpdateContent, one
 * instruction at a time. Next, whether clicked or triggered by the Tutorial_Next control, only
 * raises OnNextClicked, so the subscriber decides what comes next. Skip stops the tutorial through
 * the TutorialManager singleton. While the pad control scheme is active, showing or hiding this
 * panel refreshes the hero list panel.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

[AddComponentMenu("DOTE/GUI/Panel/TutorialInteractivePanel")]
public class TutorialInteractivePanel : GuiPanel
{
	[SerializeField]
	private float panelCenterRightPercent;

	[SerializeField]
	private float panelCenterTopPercent;

	[SerializeField]
	private AgeControlButton nextButton;

	[SerializeField]
	private AgeControlButton playButton;

	[SerializeField]
	private AgeControlButton skipButton;

	[SerializeField]
	private AgePrimitiveLabel textLabel;

	[SerializeField]
	private AgePrimitiveLabel numberLabel;

	[SerializeField]
	private AgePrimitiveLabel actionLabel;

	[SerializeField]
	private AgeTransform panelFrame;

	[SerializeField]
	private AgeTransform contentGroup;

	[SerializeField]
	private AgeTransform actionGroup;

	public System.EventHandler<System.EventArgs> OnNextClicked;

	private IInputService inputManager;

	private HeroListPanel heroListPanel;

	public float PanelCenterRightPercent
	{
		get { return this.panelCenterRightPercent; }
	}

	public float PanelCenterTopPercent
	{
		get { return this.panelCenterTopPercent; }
	}

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
	}

	#endregion

	public void UpdateContent(string text, bool nextButtonVisible, int instructionNum, int instructionsCount)
	{
		this.textLabel.Text = text;
		// Example with 3 instructions: steps 1 and 2 show skip, and show next when requested. Step
		// 3 hides both and shows play instead. The action label appears only when neither next nor
		// play is visible.
		this.nextButton.AgeTransform.Visible = nextButtonVisible && instructionNum != instructionsCount;
		this.playButton.AgeTransform.Visible = instructionsCount == instructionNum;
		this.actionLabel.AgeTransform.Visible = (!this.playButton.AgeTransform.Visible && !this.nextButton.AgeTransform.Visible);
		this.numberLabel.Text = instructionNum.ToString() + "/" + instructionsCount.ToString();
		this.skipButton.AgeTransform.Visible = instructionNum != instructionsCount;

		// compute content height
		float contentHeight = this.textLabel.AgeTransform.PixelMarginTop + this.textLabel.AgeTransform.Height + this.textLabel.AgeTransform.PixelMarginBottom;
		// Frame height stacks the content group's top margin, the text label with its vertical
		// margins, and the action group, so the frame grows with the text just set.
		this.panelFrame.Height = this.contentGroup.PixelMarginTop + contentHeight + this.actionGroup.Height;
	}

	private void OnNextButtonClick()
	{
		if (this.OnNextClicked != null)
			this.OnNextClicked(this, System.EventArgs.Empty);
	}

	private void OnSkipButtonClick()
	{
		TutorialManager tutoManager = SingletonManager.Get<TutorialManager>(true);
		if (tutoManager != null)
			tutoManager.StopTutorial();
	}

	#region Update

	/// <summary>
	/// Runs only while visible and only if Awake found the input service. Next wins over skip when
	/// both are pressed in the same frame.
	/// </summary>
	private void Update()
	{
		if (this.IsVisible && this.inputManager != null)
		{
			if (this.inputManager.GetControlDown(Control.Tutorial_Next))
			{
				this.OnNextButtonClick();
			}
			else if (this.inputManager.GetControlDown(Control.Tutorial_Skip))
			{
				this.OnSkipButtonClick();
			}
		}
	}

	#endregion

	#region IPanel

	protected override System.Collections.IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		RefreshHeroListPanel();
	}

	protected override System.Collections.IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);

		RefreshHeroListPanel();
	}


	/// <summary>
	/// The hero list panel is looked up on first use and cached for later calls.
	/// </summary>
	private void RefreshHeroListPanel()
	{
		if (this.inputManager.CurrentControlScheme == ControlScheme.Pad)
		{
			if (this.heroListPanel == null)
			{
				this.heroListPanel = SingletonManager.Get<HeroListPanel>(true);
			}

			this.heroListPanel.RefreshContent();
		}
	}

	#endregion
}
