/*
 * Shows a text bubble tracking a game object on screen. Display sets the text and tracking target,
 * shows the panel and starts its animation. With a non-negative duration, OnHidePanel runs after
 * that many seconds via Invoke by name: it clears the target, hides the panel and raises
 * OnFinished.
 */
using UnityEngine;

public class StoryDialogPanel : AutoCloseGuiPanel
{
	public event StoryDialogPanel.OnFinishedHandler OnFinished;

	protected override void Awake()
	{
		base.Awake();
		this.modifer = base.GetComponent<AgeModifier>();
	}

	public void Display(string text, Transform tfm, Camera camera, float duration = -1f)
	{
		this.textLabel.Text = text;
		GameToScreenPositionSync component = base.GetComponent<GameToScreenPositionSync>();
		component.Camera = camera;
		component.GameEntityTfm = tfm;
		this.Show(new object[0]);
		this.modifer.StartAnimation();
		if (duration >= 0f)
		{
			base.Invoke("OnHidePanel", duration);
		}
	}

	private void OnHidePanel()
	{
		base.GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;
		this.Hide(false);
		if (this.OnFinished != null)
		{
			this.OnFinished();
		}
	}

	private void Update()
	{
	}

	[SerializeField]
	private AgePrimitiveLabel textLabel;

	private AgeModifier modifer;

	public delegate void OnFinishedHandler();
}
