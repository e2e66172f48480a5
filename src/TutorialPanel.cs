/*
 * Paged tutorial whose page texts are localization keys built from textLoc plus a 1-based page
 * number. The page count is found on the first start and kept. Every page change goes through
 * UpdatePagesDisplay, which redraws the text, the counter and the buttons. Update polls input only
 * once the input service and Dungeon have been found and the dungeon is displayed. Tutorial_Play
 * toggles the panel, and while it is visible the skip and next controls step backward and forward.
 */
using System;
using UnityEngine;
using Cyrotor;


using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

[AddComponentMenu("DOTE/GUI/Panel/TutorialPanel")]
public class TutorialPanel : GuiPanel
{
	[SerializeField]
	private string textLoc = "%TutorialText";

	[SerializeField]
	private AgeControlButton previousButton;

	[SerializeField]
	private AgeControlButton nextButton;

	[SerializeField]
	private AgeControlButton skipButton;

	[SerializeField]
	private AgeControlButton playButton;

	[SerializeField] 
	private AgePrimitiveLabel pageNumLabel;

	[SerializeField]
	private AgePrimitiveLabel pageLabel;

	public EventHandler<EventArgs> OnNextClicked;

	/// <summary>
	/// -1 means the pages have not been counted yet; StartTutorial replaces it with the real count.
	/// </summary>
	private int pageCount = -1;
	private int currentPageIndex = 0;

	private Dungeon dungeon;

	private IInputService inputManager;

	public void StartTutorial(float delay = 0.0f)
	{
		if (this.pageCount < 0)
		{
			//Count # of pages available
			this.pageCount = 0;
			// Probes keys %TutorialText1, %TutorialText2 and so on until the localizer returns a
			// key unchanged, which is taken as a missing entry. For example, with entries 1 to 4
			// the probe of 5 fails and pageCount ends at 4.
			while (AgeLocalizer.Instance.LocalizeString(this.textLoc+(this.pageCount+1).ToString())!=this.textLoc+(this.pageCount+1).ToString())
			{
				this.pageCount++;
			}
		}

		//Set 1st page
		this.currentPageIndex = 0;

		this.UpdatePagesDisplay();
		this.Show();
	}

	public void StopTutorial()
	{
		this.Hide(false);
	}

	public void ToggleTutorial()
	{
		if (this.IsVisible)
		{
			this.StopTutorial();
		}
		else
		{
			this.StartTutorial(0f);
		}
	}

	private void UpdatePagesDisplay()
	{
		this.pageLabel.Text = AgeLocalizer.Instance.LocalizeString(this.textLoc+(this.currentPageIndex+1).ToString());
		this.pageNumLabel.Text = (this.currentPageIndex+1).ToString() + "/" + this.pageCount;

		this.previousButton.AgeTransform.Visible = this.currentPageIndex > 0;
		this.nextButton.AgeTransform.Visible = this.currentPageIndex < this.pageCount-1;
		// On the last page play replaces next. With pageCount 0, play is shown and the counter
		// reads 1/0.
		this.playButton.AgeTransform.Visible = this.currentPageIndex >= this.pageCount-1;
	}

	private void OnNextButtonClick()
	{
		if (OnNextClicked!=null)
			OnNextClicked(this, EventArgs.Empty);
	}

	private void GoToNextPage()
	{
		// Stepping past the last page logs an error and closes the tutorial instead.
		if (this.currentPageIndex>=this.pageCount-1)
		{
			Cyrotor.Diagnostics.LogError("Already reached last page");
			this.StopTutorial();
			return;
		}

		this.currentPageIndex++;
		this.UpdatePagesDisplay();
	}

	private void OnPreviousButtonClick()
	{
		this.GoToPreviousPage();
	}

	private void GoToPreviousPage()
	{
		if (this.currentPageIndex<=0)
		{
			Cyrotor.Diagnostics.LogError("Already reached first page");
			return;
		}

		this.currentPageIndex--;
		this.UpdatePagesDisplay();
	}

	private void OnSkipButtonClick()
	{
		this.StopTutorial();
	}

	private void OnPlayButtonClick()
	{
		this.StopTutorial();
	}
	
	#region Update

	private void Update()
	{
		if (this.inputManager == null)
		{
			this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
			if (this.inputManager == null)
				return;
		}

		if (this.dungeon == null)
		{
			this.dungeon = SingletonManager.Get<Dungeon>(false);
			if (this.dungeon == null)
				return;
		}
		if (!this.dungeon.IsDisplayed)
			return;

		if (this.inputManager.GetControlDown(Control.Tutorial_Play))
		{
			this.ToggleTutorial();
		}

		if (this.IsVisible)
		{
			if (this.inputManager.GetControlDown(Control.Tutorial_Skip))
			{
				this.GoToPreviousPage();
			}
			else if (this.inputManager.GetControlDown(Control.Tutorial_Next))
			{
				this.GoToNextPage();
			}
		}
	}
	#endregion

}
