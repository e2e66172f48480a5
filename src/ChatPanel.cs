/*
 * Multiplayer chat box that lists the chat manager's lines in a scrolled column and takes input in
 * a text field. Sent messages go into a short history that the arrow keys walk through. Start
 * gathers the services and then calls Load, whose OnLoad builds the row delegate, reserves rows
 * and subscribes to new messages; those messages refresh the panel only while it is visible.
 * Focusing the field disables global keyboard shortcuts and unfocusing re-enables them, with
 * isFocused tracking which state applies. Show, Focus and ShowIfAvailable all depend on
 * IsChatSystemAvailable, which subclasses can override.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatPanel : GuiPanel
{
    public AgePrimitiveImage InputFrame;
    public AgeTransform ChatLineLabelsContainer;
    public AgeControlScrollView ChatLineLabelsScrollView;

    public AgeControlTextField InputTextField;

    public Transform ChatLineLabelPrefab;

    public AgePrimitiveLabel FirstTimeDescription;

    protected GameNetworkManager gameNetManager;

    protected ChatManager chatManager;

    private List<string> inputHistory = new List<string>();
    
    private IInputService inputManager;

    /// <summary>
    /// Index of the history entry currently shown. After each store it is set to Count, one past
    /// the newest entry.
    /// </summary>
    private int historyCarret;

    private AgeTransform.RefreshTableItem<string> setupChatLineDelegate;

    /// <summary>
    /// Guards Focus and Unfocus so the shortcut disable and enable calls are not repeated.
    /// </summary>
    private bool isFocused;
    
    public override void RefreshContent()
    {
        this.ChatLineLabelsContainer.RefreshChildrenIList<string>(this.chatManager.ChatLines, setupChatLineDelegate, forceRefresh: true);
        // Height restarts at 0 and grows row by row. Example: rows of height 20, 40 and 20 get Y
        // values 0, 20 and 60, and the container ends at 80.
        this.ChatLineLabelsContainer.Height = 0.0f;

        var buffer = this.ChatLineLabelsContainer.GetChildren<AgeTransform>(includeInvisible: true);
        for (var index = 0; index < buffer.Count; index++)
        {
            var chatLineLabel = buffer[index];
            chatLineLabel.Y = this.ChatLineLabelsContainer.Height;

            this.ChatLineLabelsContainer.Height += chatLineLabel.Height;
        }

        // Re-lays out the scroll view inside the panel's rect, then scrolls to the bottom so the
        // newest line is in view.
        this.ChatLineLabelsScrollView.AgeTransform.UpdateHierarchy(new Rect(this.AgeTransform.X, this.AgeTransform.Y, this.AgeTransform.Width, this.AgeTransform.Height));
        this.ChatLineLabelsScrollView.ResetDown();
    }

    public void Focus()
    {
        if (isFocused)
        {
            return;
        }

        if (!IsChatSystemAvailable())
        {
            return;
        }

        // Focus is refused while the loading screen is visible.
        var gameLoadingScreen = SingletonManager.Get<GameLoadingScreen>(throwOnError: true);
        if (gameLoadingScreen.IsVisible)
        {
            return;
        }
        
        AgeManager.Instance.FocusedControl = this.InputTextField;
        // Validation has no target until ActivateChatAtNextFrame restores it a frame later, so
        // nothing is validated in the frame the chat gains focus.
        this.InputTextField.OnValidateObject = null;

        this.StartCoroutine("ActivateChatAtNextFrame");
        this.OnFocus();
    }

    public void Unfocus()
    {
        if (!isFocused)
        {
            return;
        }

        AgeManager.Instance.FocusedControl = null;
        this.OnUnfocus();
    }

    public void OnResized()
    {
        this.ChatLineLabelsScrollView.AgeTransform.UpdateHierarchy(new Rect(this.AgeTransform.X, this.AgeTransform.Y, this.AgeTransform.Width, this.AgeTransform.Height));
        this.ChatLineLabelsScrollView.ResetDown();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // The hint text shows again on every show. OnFocus hides it.
        this.FirstTimeDescription.AgeTransform.Visible = true;
        this.InputTextField.ReplaceInputText(string.Empty);
        this.RefreshContent();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // The delegate is created once, so every refresh reuses the same instance.
        this.setupChatLineDelegate = this.SetupChatLine;
        this.InputTextField.ValidChars = AgeLocalizer.Instance.LocalizeString("%ChatValidChars");
        // Pre-creates 50 row instances from the prefab.
        this.ChatLineLabelsContainer.ReserveChildren(50, ChatLineLabelPrefab, "ChatLineLabel");

        // Depends on Start having set chatManager before it calls Load.
        this.chatManager.OnNewChatMessage += this.ChatManager_OnNewChatMessage;
    }

    protected override void OnUnload()
    {
        this.setupChatLineDelegate = null;

        base.OnUnload();
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();

        this.inputManager = Services.GetService<IInputService>();
        this.gameNetManager = SingletonManager.Get<GameNetworkManager>(throwOnError: true);
        this.chatManager = SingletonManager.Get<ChatManager>(throwOnError: true);

        this.Load();
    }
    
    private void ChatManager_OnNewChatMessage(object sender, System.EventArgs e)
    {
        if (this.IsVisible)
        {
            this.RefreshContent();
        }
    }

    private void SetupChatLine(AgeTransform tableItem, string chatLine, int index)
    {
        var label = tableItem.GetComponent<AgePrimitiveLabel>();

        if (label == null)
        {
            return;
        }

        // Height is zeroed before the text is set. RefreshContent later reads each row's Height to
        // stack the rows.
        label.AgeTransform.Height = 0.0f;
        label.ForceText(chatLine);
    }

    private void OnChatFieldValidate(GameObject caller)
    {
        // Empty input is neither sent nor stored in the history.
        if (!string.IsNullOrEmpty(this.InputTextField.AgePrimitiveLabel.Text))
        {
            this.chatManager.SendChatMessage(this.InputTextField.AgePrimitiveLabel.Text);
            this.StoreInHistory(this.InputTextField.AgePrimitiveLabel.Text);
            this.InputTextField.AgePrimitiveLabel.Text = string.Empty;
        }

        // If we are still holding control or shift or whatever OnKeyDown will not be called.
        // It will be called only after we release+press again.
        // So we need to unfocus here also.
        if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl) && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            this.Unfocus();
        }
    }

    private void OnChatFieldGainFocus(GameObject caller)
    {
        // inputManager is set only in Start, and OnFocus and OnUnfocus call it. Focus events that
        // arrive before Start are therefore ignored.
        if (this.inputManager != null)
        {
            this.OnFocus();
        }
    }

    private void OnChatFieldLoseFocus(GameObject caller)
    {
        if (this.inputManager != null)
        {
            this.OnUnfocus();
        }
    }

    private void OnFocus()
    {
        this.FirstTimeDescription.AgeTransform.Visible = false;
        this.inputManager.DisableKeyboardShortcuts();
        this.isFocused = true;
    }

    private void OnUnfocus()
    {
        this.inputManager.EnableKeyboardShortcuts();
        this.isFocused = false;
    }

    private void OnKeyDown()
    {
        if (AgeManager.Instance.FocusedControl != this.InputTextField)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            this.OnHistoryDown();
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            this.OnHistoryUp();
        }
        else if (this.inputManager.GetControlDown(Control.Escape))
        {
            this.Unfocus();
        }
    }

    private void OnHistoryDown()
    {
        // Down moves toward newer entries and stops at the last one. With history [a, b, c] and
        // the caret at 3, Up shows c (caret 2), Up shows b (caret 1), Down shows c again, and a
        // further Down does nothing.
        if (this.historyCarret < this.inputHistory.Count - 1)
        {
            this.historyCarret++;

            this.InputTextField.ReplaceInputText(inputHistory[this.historyCarret]);
        }
    }

    private void OnHistoryUp()
    {
        if (this.historyCarret > 0)
        {
            this.historyCarret--;

            this.InputTextField.ReplaceInputText(inputHistory[this.historyCarret]);
        }
    }

    private void StoreInHistory(string inputText)
    {
        // Drops the oldest entry when the history is full at 20, before the duplicate check. The
        // list therefore never exceeds 20 entries, and a repeated entry can leave it at 19.
        if (this.inputHistory.Count >= 20)
        {
            this.inputHistory.RemoveAt(0);
        }

        // Remove the item to avoid duplicates.
        int existingIndex = this.inputHistory.FindIndex(command => command == inputText);
        // A repeated message moves to the newest position instead of appearing twice.
        if (existingIndex != -1)
        {
            this.inputHistory.RemoveAt(existingIndex);
        }

        this.inputHistory.Add(inputText);

        // Move carret to the end
        this.historyCarret = this.inputHistory.Count;
    }

    private IEnumerator ActivateChatAtNextFrame()
    {
        yield return null;
        this.InputTextField.OnValidateObject = this.gameObject;
    }

    protected virtual bool IsChatSystemAvailable()
    {
        // Chat is available only during a multiplayer network session.
        return this.gameNetManager.IsMultiplayerSession();
    }

    public void ShowIfAvailable()
    {
        if (this.IsChatSystemAvailable())
        {
            this.Show();
        }
        else
        {
            this.Hide(instant: true);
        }
    }

    public override void Show(params object[] parameters)
    {
        // Show does nothing when chat is unavailable, which is why ShowIfAvailable hides the panel
        // explicitly in that case.
        if (!this.IsChatSystemAvailable())
        {
            return;
        }

        base.Show(parameters);
    }
}
