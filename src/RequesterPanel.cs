/*
 * Shows a modal message with either an OK button or Yes and No buttons, and reports the choice
 * through a callback. Display fills the labels, stores the handler, the button mode and an
 * optional countdown, then shows the panel. Clicks, the Return key, escape and countdown expiry
 * all go through the same button handlers. While shown, the panel sits in the popup stack so that
 * escape reaches it.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class RequesterPanel : GuiModalPanel, IPopupMenuPanel
{
    public enum Result
    {
        OK,
        Yes,
        No
    }

    public enum ButtonsMode
    {
        OK,
        YesNo
    }

    public delegate void ResultEventHandler(Result result);

    [SerializeField]
    private AgePrimitiveLabel titleLabel;
    [SerializeField]
    private AgePrimitiveLabel messageLabel;
    [SerializeField]
    private AgeTransform okButton;
    [SerializeField]
    private AgeTransform yesButton;
    [SerializeField]
    private AgeTransform noButton;

    private ResultEventHandler onResult;
    private ButtonsMode buttonsMode;

    private string message;
    /// <summary>
    /// Seconds left on the countdown. A value of zero or less means no countdown, and OnHide sets
    /// it to -1.
    /// </summary>
    private float remainingDuration;
    /// <summary>
    /// When true, each button handler hides the panel before calling the result handler.
    /// </summary>
    private bool hideOnCB;

    Album album;

    IInputService inputManager;

    /// <summary>
    /// Hides the panel.
    /// </summary>
    /// <param name="instant">if set to <c>true</c> the hide transition must be instant.</param>
    public override void Hide(bool instant = false)
    {
        base.Hide(instant);
    }

    public void Display(string message, ResultEventHandler handler = null,
                                         ButtonsMode buttonsMode = ButtonsMode.OK,
                                         string title = "%RequesterPanelTitle",
                                         float duration = -1.0f,
                                         bool hideOnCB = true)
    {
        Diagnostics.Log("RequesterPanel message: {0}", message);

        this.titleLabel.Text = title;

        this.message = message;
        this.messageLabel.Text = message;
        this.onResult = handler;
        this.buttonsMode = buttonsMode;
        this.hideOnCB = hideOnCB;

        if (this.album == null)
        {
            this.album = SingletonManager.Get<Album>();
        }

        // A positive duration starts a countdown whose text replaces the plain message at once.
        // Any other duration leaves remainingDuration untouched.
        if (duration > 0.0f)
        {
            this.remainingDuration = duration;
            UpdateRemainingDurationDisplay();
        }

        switch (buttonsMode)
        {
            case ButtonsMode.OK:
                this.okButton.Visible = true;
                this.yesButton.Visible = false;
                this.noButton.Visible = false;
                break;

            case ButtonsMode.YesNo:
                this.okButton.Visible = false;
                this.yesButton.Visible = true;
                this.noButton.Visible = true;
                break;
        }

        // An open album loses focus while the requester is up.
        if (this.album != null && this.album.IsDisplayed)
        {
            this.album.Focus(false, 0);
        }

        Show();
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        this.inputManager = Services.GetService<IInputService>();
        // Under touch controls, a change in hero selection hides the panel without calling the
        // result handler.
        if (this.inputManager.CurrentControlScheme == ControlScheme.Touch)
        {
            Services.GetService<IGameEventService>().OnHeroSelectionChanged += new HeroSelectionEventHandler(this.OnHeroSelectionChanged);
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        PopupMenuPanel.RegisterPopupMenuPanel(this);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
        PopupMenuPanel.UnregisterPopupMenuPanel(this);
        this.remainingDuration = -1.0f;
    }

    protected override void Awake()
    {
        base.Awake();
        // Registering here lets other code reach this panel through
        // SingletonManager.Get<RequesterPanel>().
        SingletonManager.RegisterInstance(this);
    }

    private void OnOkButtonClicked()
    {
        if (this.hideOnCB)
            this.Hide();
        if (this.onResult != null)
            this.onResult(Result.OK);
    }

    private void OnYesButtonClicked()
    {
        if (this.hideOnCB)
            this.Hide();
        if (this.onResult != null)
            this.onResult(Result.Yes);
    }

    private void OnNoButtonClicked()
    {
        if (this.hideOnCB)
            this.Hide();
        if (this.onResult != null)
            this.onResult(Result.No);
    }

    /// <summary>
    /// Escape counts as OK in OK mode and as No in Yes/No mode, so escape never produces a Yes.
    /// </summary>
    public virtual void OnEscapeBehavior()
    {
        switch (this.buttonsMode)
        {
            case ButtonsMode.OK:
                this.OnOkButtonClicked();
                break;

            case ButtonsMode.YesNo:
                this.OnNoButtonClicked();
                break;
        }
    }

    private void OnHeroSelectionChanged()
    {
        this.Hide();
    }

    private void UpdateRemainingDurationDisplay()
    {
        if (this.remainingDuration > 0.0f)
        {
            // The message is treated as a localization key, and $TimeLeft is rounded up, so 0.8
            // seconds shows as 1.
            this.messageLabel.Text = AgeLocalizer.Instance.LocalizeString(message).Replace("$TimeLeft", Mathf.CeilToInt(this.remainingDuration).ToString());
        }
    }

    private void Update()
    {
        if (!IsVisible)
        {
            return;
        }

        // Return confirms: it answers OK in OK mode and Yes in Yes/No mode.
        if (this.inputManager.GetControlDown(Control.Return))
        {
            switch (this.buttonsMode)
            {
                case ButtonsMode.OK:
                    this.OnOkButtonClicked();
                    break;

                case ButtonsMode.YesNo:
                    this.OnYesButtonClicked();
                    break;
            }
        }

        if (this.remainingDuration > 0.0f)
        {
            // The countdown runs on real time. With a 5-second duration, the label shows 1 after
            // 4.2 seconds, and once the time reaches zero or below the panel answers No.
            this.remainingDuration -= DungeonsApplication.GetRealtimeDelta();
            UpdateRemainingDurationDisplay();

            if (this.remainingDuration <= 0.0f)
            {
                this.OnNoButtonClicked();
            }
        }
    }
}
