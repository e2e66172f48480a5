/*
 * Message dialog with a title, body and OK button, plus a more-info button shown only when a
 * non-empty URL is given. That button opens the URL through Application.OpenURL.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

public class DisclaimerPanel : GuiPanel
{
	[SerializeField]
	private AgePrimitiveLabel titleLabel;
	[SerializeField]
	private AgePrimitiveLabel messageLabel;
	[SerializeField]
	private AgeTransform moreInfoButton;

	private string moreInfoURL;

	public void Display(string title, string message, string moreInfoURL = null)
	{
		this.moreInfoURL = moreInfoURL;

		this.titleLabel.Text = title;
		this.messageLabel.Text = message;
		// A null or empty URL hides the button, so the stored value must be set first.
		this.moreInfoButton.Visible = !string.IsNullOrEmpty(this.moreInfoURL);

		this.Show();
	}

	private void OnOKButtonClick()
	{
		this.Hide();
	}

	private void OnMoreInfoButtonClick()
	{
		if (!string.IsNullOrEmpty(this.moreInfoURL))
		{
			UnityEngine.Application.OpenURL(this.moreInfoURL);
		}
	}
}
