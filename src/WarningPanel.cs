/*
 * Modal warning popup: SetContentAndShow localizes the given title and message keys and then shows
 * the panel. While shown, it is registered with PopupMenuPanel so escape hides it. It registers
 * itself as a singleton in Awake.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

[AddComponentMenu("DOTE/GUI/Panel/WarningPanel")]
public class WarningPanel : GuiModalPanel, IPopupMenuPanel
{
	 [SerializeField]
    private AgePrimitiveLabel titleLabel;

	[SerializeField]
    private AgePrimitiveLabel messageLabel;
	 
	[SerializeField]
    private AgeTransform okButton;

	//
	//-- Launchers

    /// <summary>
    /// Sets the content and show.
    /// </summary>
    public void SetContentAndShow(string message, string title)
    {
		//Set content
		titleLabel.Text = AgeLocalizer.Instance.LocalizeString(title);
		messageLabel.Text = AgeLocalizer.Instance.LocalizeString(message);
        this.Show();


    }

    //
    //-- IPopupMenuPanel

    public virtual void OnEscapeBehavior()
    {
        this.Hide();
    }

    //
    //-- IGuiPanel

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Registration happens after the base show finishes and is undone on hide, so escape
        // reaches this panel only while it is up.
        PopupMenuPanel.RegisterPopupMenuPanel(this);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);

        PopupMenuPanel.UnregisterPopupMenuPanel(this);
    }

	protected override void Awake()
    {
		base.Awake();

       SingletonManager.RegisterInstance(this);
    }
	
	#region Callbacks
	private void OnOkButtonClicked()
	{
		this.Hide();
	}
	#endregion
	

}
