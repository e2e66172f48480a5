/*
 * Notification log with a label for the newest line and a label holding earlier lines in a
 * StringBuilder trimmed near 3000 characters. AddLog localizes and colours the text, moves the
 * previous newest line into the history, re-measures both labels and sizes the scroll area for the
 * current mode. Reduced mode shows only the newest line; SwitchDisplay toggles it and Reset clears
 * everything.
 */
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Text;
using UnityEngine;

public class LogPanel : GuiPanel
{
	[SerializeField]
	private Color errorTextColor = Color.white;

	[SerializeField]
	private Color alertTextColor = Color.white;

	[SerializeField]
	private Color eventTextColor = Color.white;

	[SerializeField]
	private Color dialogueTextColor = Color.white;

	[SerializeField]
	private Color messageTextColor = Color.white;

	[SerializeField]
	private Color unlockTextColor = Color.white;

	[SerializeField]
	private Color albumTextColor = Color.white;

	[SerializeField]
	private AgeTransform logArea = null;

	[SerializeField]
	private AgePrimitiveLabel remainingLinesLabel = null;

	[SerializeField]
	private AgePrimitiveLabel lastLineLabel = null;

	[SerializeField]
	private AgePrimitiveImage icon = null;

	[SerializeField]
	private AgeControlScrollView scrollView = null;

	[SerializeField]
	private AgePrimitiveImage button = null;

	[SerializeField]
	private Texture2D buttonShow = null;

	[SerializeField]
	private Texture2D buttonHide = null;
	
	[SerializeField]
	private AgeTransform backgroundGeneral = null;

	/// <summary>
	/// Reset sets this to true and then flips it through OnButtonClick, so a Reset ends in full
	/// mode.
	/// </summary>
	private bool reducedMode = false;
	private StringBuilder previousLinesStringBuilder = new StringBuilder();

	public bool IsReduced { get { return this.reducedMode; } }

	public override void Initialize()
	{
		base.Initialize();

		this.scrollView.ResetDown();

		this.UpdateButtonTexture();
	}

	public void AddLog(string text, NotificationType notifType, Cyrotor.StaticString eventType = null)
	{
		if (notifType == NotificationType.Dialogue && !string.IsNullOrEmpty((string)eventType))
		{
			// Dialogue lines get the speaker prefix looked up as "%" + eventType + "_FirstName".
			text = AgeLocalizer.Instance.LocalizeString("%" + (string)eventType + "_FirstName") + ": " + text;
		}
		else
		{
			text = AgeLocalizer.Instance.LocalizeString(text);
		}

		text = this.ColorLogText(text, notifType, eventType);

		// The previous newest line moves into the history only if it is not empty, so the first
		// AddLog after Reset adds nothing there.
		if (!string.IsNullOrEmpty(this.lastLineLabel.Text))
		{
			if (this.previousLinesStringBuilder.Length > 0)
			{
				this.previousLinesStringBuilder.Append(System.Environment.NewLine);
			}

			this.previousLinesStringBuilder.Append(this.lastLineLabel.Text);

			// Erase first line once the log exceeds 3000 characters
			if (this.previousLinesStringBuilder.Length > 3000)
			{
				// Only the first line is dropped per call, so the history can stay above 3000
				// characters; if there is no newline, or it is at index 0, nothing is removed.
				int newLineIndex = this.previousLinesStringBuilder.ToString().IndexOf(System.Environment.NewLine);

				if (newLineIndex > 0)
				{
					this.previousLinesStringBuilder.Remove(0, newLineIndex + System.Environment.NewLine.Length);
				}
			}
		}

		// Heights are zeroed before ForceText and read back afterwards to size the scroll area.
		this.remainingLinesLabel.AgeTransform.Height = 0f;
		this.remainingLinesLabel.ForceText(this.previousLinesStringBuilder.ToString());

		this.lastLineLabel.AgeTransform.Height = 0f;
		this.lastLineLabel.ForceText(AgeLocalizer.Instance.LocalizeString(text));

		if (!this.reducedMode)
		{
			this.scrollView.VirtualArea.Height = this.remainingLinesLabel.AgeTransform.Height + this.lastLineLabel.AgeTransform.Height;
			// Aligns the bottom of the content with the viewport: viewport 100 and content 250
			// give Y of -150.
			this.scrollView.VirtualArea.Y = this.scrollView.Viewport.Height - this.scrollView.VirtualArea.Height;
		}
		else
		{
			// In reduced mode the viewport shrinks to the height of the newest line.
			this.scrollView.VirtualArea.Height = this.lastLineLabel.AgeTransform.Height;
			this.scrollView.Viewport.Height = this.scrollView.VirtualArea.Height;
		}
		this.scrollView.ResetDown();

		this.icon.Image = GetNotificationIcon(eventType);
	}

	public void Reset()
	{
		this.previousLinesStringBuilder.Length = 0;
		this.remainingLinesLabel.Text = string.Empty;
		this.lastLineLabel.Text = string.Empty;

		this.icon.Image = GuiManager.GetTransparentTexture();
		this.reducedMode = true;
		this.OnButtonClick();

		this.lastLineLabel.AgeTransform.Height = 0f;
		this.remainingLinesLabel.AgeTransform.Height = 0f;
		this.scrollView.VirtualArea.Height = 0f;
	}
	
	public void OnButtonClick()
	{
		this.SwitchDisplay(!this.reducedMode);
	}

	public void SwitchDisplay(bool reduced)
	{
		this.reducedMode = reduced;
		
		this.backgroundGeneral.Visible = !reducedMode;
		this.scrollView.Viewport.AttachTop = !reducedMode;
		// The viewport is the newest line's height when reduced and the whole scroll view's height
		// otherwise.
		this.scrollView.Viewport.Height = (this.reducedMode ? this.lastLineLabel.AgeTransform.Height : this.scrollView.AgeTransform.Height);
		this.remainingLinesLabel.AgeTransform.Visible = !reducedMode;

		if (!reducedMode)
		{
			this.scrollView.VirtualArea.Height = this.remainingLinesLabel.AgeTransform.Height + this.lastLineLabel.AgeTransform.Height;
		}
		else
		{
			this.scrollView.VirtualArea.Height = this.lastLineLabel.AgeTransform.Height;
		}
		this.scrollView.ResetDown();

		this.UpdateButtonTexture();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		
		this.RefreshContent();
	}

	private string ColorLogText(string text, NotificationType type, Cyrotor.StaticString eventType)
	{
		Color color;
		switch (type)
		{
			case NotificationType.Error:
				{
					color = this.errorTextColor;
					break;
				}
			case NotificationType.Alert:
				{
					color = this.alertTextColor;
					break;
				}
			case NotificationType.Dialogue:
				{
					color = this.dialogueTextColor;
					break;
				}
			case NotificationType.Event:
				{
					color = this.eventTextColor;
					break;
				}
			case NotificationType.AlbumPicture:
				{
					color = this.albumTextColor;
					break;
				}
			// Backstory and MiscUnlock share the unlock colour; unlisted types use the message
			// colour.
			case NotificationType.Backstory:
			case NotificationType.MiscUnlock:
				{
					color = this.unlockTextColor;
					break;
				}
			default:
				{
					color = this.messageTextColor;
					break;
				}
		}

		string hexColor;
		AgeUtils.ColorToHexaKey(color, out hexColor);

		// The text is wrapped between the hex colour key and the "#REVERT#" marker.
		return hexColor + text + "#REVERT#";
	}

	/// <summary>
	/// A null eventType, or one with no GUI element or small icon, logs a warning and returns the
	/// transparent texture.
	/// </summary>
	public static Texture2D GetNotificationIcon(Cyrotor.StaticString eventType)
	{
		// Icon if the type is an event
		if (eventType != null)
		{
			GuiElement guiElement;
			IGuiService guiService = Services.GetService<IGuiService>();
			Texture2D icon;
			if(guiService != null && guiService.GuiPanelHelper.TryGetGuiElement(eventType, out guiElement)
			   && guiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out icon))
			{
				return icon;
			}
		}

		Diagnostics.LogWarning("No log icon found for event: " + (string) eventType);
		return GuiManager.GetTransparentTexture();
	}

	private void UpdateButtonTexture()
	{
		// The button shows the hide texture in full mode and the show texture in reduced mode.
		this.button.Image = (!this.reducedMode ? this.buttonHide : this.buttonShow);
	}
}
