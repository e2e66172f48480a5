/*
 * Shows queued text notifications one at a time. EnqueueNotification drops a message already
 * queued or currently shown, and drops every new message while the victory or game-over panel is
 * visible unless foreGround is set. Update dequeues the next notification once nextDisplayTime is
 * reached, styles it by type, picks an icon, resizes the panel and starts its animations. When the
 * queue is empty and the area's modifiers have stopped, the panel clears itself and hides, and
 * hiding discards whatever is still queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanel : GuiPanel
{
    [SerializeField]
    private Color messageDefaultColor;

    [SerializeField]
    private Color messageErrorColor;

    [SerializeField]
    private AgePrimitiveLabel messageLabel;

    [SerializeField]
    private AgeControlButton button;

    [SerializeField]
    private AgeTransform notificationArea;

    /// <summary>
    /// Together with maxDisplayDuration, this sets how long a notification stays up: the maximum
    /// when nothing is waiting, cut back to this minimum once another one is queued.
    /// </summary>
    [SerializeField]
    private float minDisplayDuration;

    [SerializeField]
    private float maxDisplayDuration;

    [SerializeField]
    private AgeTransform backgroundLeft;

    [SerializeField]
    private AgeTransform backgroundRight;

    [SerializeField]
    private AgePrimitiveImage icon;

    [SerializeField]
    private Texture2D transparentImage;

    /// <summary>
    /// Time the current notification appeared; an enqueue while visible measures the minimum
    /// duration from it.
    /// </summary>
    private float currentDisplayStartTime;

    private float nextDisplayTime;

    private Queue<NotificationData> notificationsQueue;

    private NotificationData currentNotification;

    /// <summary>
    /// Panel width without an icon, captured in Awake and used as the base for each resize.
    /// </summary>
    private float initialWidth;

    public NotificationData CurrentNotification
    {
        get
        {
            return this.currentNotification;
        }
    }

    public void EnqueueNotification(string message, NotificationType type = NotificationType.Message, NotificationClickHandler onClick = null, bool foreGround = false, string notificationInformation = null)
    {
        if (this.ContainsMessage(message) || this.messageLabel.Text == message)
        {
            return;
        }
        if (foreGround || (!SingletonManager.Get<VictoryPanel>(true).IsVisible && !SingletonManager.Get<GameOverPanel>(true).IsVisible))
        {
            this.notificationsQueue.Enqueue(new NotificationData(type, message, onClick, notificationInformation));
            if (base.IsVisible)
            {
                // Cuts the current display back to its minimum. With min 2 and max 5, a
                // notification shown at 10 is due to be replaced at 15; enqueueing another at 11
                // moves that to 12, and one enqueued at 13 appears on the next frame.
                this.nextDisplayTime = this.currentDisplayStartTime + this.minDisplayDuration;
            }
            else
            {
                this.nextDisplayTime = Time.time;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.notificationsQueue = new Queue<NotificationData>();
        this.initialWidth = base.AgeTransform.Width;
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.notificationArea.Visible = false;
        // Queued notifications are discarded, not kept for the next showing.
        this.notificationsQueue.Clear();
        yield return base.OnHide(instant);
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        this.notificationArea.Visible = true;
        this.notificationArea.ResetAllModifiers(true, false);
        // Requires an AgeModifierAlpha on the notification area; its start alpha is restored
        // before each showing.
        this.notificationArea.Alpha = this.notificationArea.GetComponent<AgeModifierAlpha>().StartAlpha;
        yield return base.OnShow(parameters);
        this.RefreshContent();
        yield break;
    }

    private void Update()
    {
        if (this.notificationsQueue.Count > 0 && Time.time >= this.nextDisplayTime)
        {
            this.Show(new object[0]);
            this.currentNotification = this.notificationsQueue.Dequeue();
            // Message type replays the label, background and icon modifiers, while Error and Alert
            // set both backgrounds to a fixed 225 width at full opacity instead of animating them.
            if (this.currentNotification.MessageType == NotificationType.Message)
            {
                this.messageLabel.AgeTransform.StartAllModifiers(true, false);
                this.backgroundLeft.StartAllModifiers(true, false);
                this.backgroundRight.StartAllModifiers(true, false);
                this.icon.AgeTransform.StartAllModifiers(true, false);
            }
            else if (this.currentNotification.MessageType == NotificationType.Error)
            {
                this.backgroundLeft.Width = 225f;
                this.backgroundRight.Width = 225f;
                this.backgroundLeft.Alpha = 1f;
                this.backgroundRight.Alpha = 1f;
            }
            else if (this.currentNotification.MessageType == NotificationType.Alert)
            {
                this.backgroundLeft.Width = 225f;
                this.backgroundRight.Width = 225f;
                this.backgroundLeft.Alpha = 1f;
                this.backgroundRight.Alpha = 1f;
            }
            // The icon is reset for every notification. Event types look it up through LogPanel by
            // key; other types treat NotificationInformation as a GUI element name and keep the
            // reset image if that lookup fails.
            this.icon.Image = this.transparentImage;
            if (this.currentNotification.MessageType == NotificationType.Event)
            {
                this.icon.Image = LogPanel.GetNotificationIcon(this.currentNotification.NotificationInformation);
            }
            else if (!string.IsNullOrEmpty(this.CurrentNotification.NotificationInformation))
            {
                IGuiService service = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
                GuiElement iconGuiElement;
                Texture2D iconTexture;
                if (service != null && service.GuiPanelHelper.TryGetGuiElement(this.CurrentNotification.NotificationInformation, out iconGuiElement) && service.GuiPanelHelper.TryGetTextureFromIcon(iconGuiElement, IconSize.Small, out iconTexture))
                {
                    this.icon.Image = iconTexture;
                }
            }
            // A null image is replaced with a transparent texture, and no room is reserved for it
            // in the width and offset below.
            bool hasIcon = false;
            if (this.icon.Image != null)
            {
                hasIcon = true;
            }
            else
            {
                this.icon.Image = GuiManager.GetTransparentTexture();
            }
            // With an icon, the width grows by the icon's width and the label shifts right by the
            // same amount, both scaled: an initial width of 400 and an icon of 64 at factor 1 give
            // 464 and an offset of 64.
            this.AgeTransform.Width = (float)((!hasIcon) ? this.initialWidth : (this.initialWidth + this.icon.AgeTransform.Width)) * AgeUtils.CurrentUpscaleFactor();
            this.messageLabel.AgeTransform.PixelOffsetLeft = ((!hasIcon) ? 0f : this.icon.AgeTransform.Width) * AgeUtils.CurrentUpscaleFactor();
            this.messageLabel.Text = this.currentNotification.Message;
            // The button is clickable only when the notification has a click handler; OnNotifClick
            // then runs it.
            this.button.AgeTransform.Enable = (this.currentNotification.OnClick != null);
            this.notificationArea.Visible = true;
            this.notificationArea.StartAllModifiers(true, false);
            this.currentDisplayStartTime = Time.time;
            // The current notification stays for the maximum duration unless another enqueue
            // shortens it.
            this.nextDisplayTime = Time.time + this.maxDisplayDuration;
        }
        else if (this.notificationArea.Visible && !this.notificationArea.ModifiersRunning)
        {
            this.currentNotification = null;
            this.messageLabel.Text = string.Empty;
            this.notificationArea.Visible = false;
            this.Hide(true);
        }
    }

    private bool ContainsMessage(string message)
    {
        // Linear scan by string equality over the queued messages; the message on screen is
        // checked separately by the caller.
        using (Queue<NotificationData>.Enumerator enumerator = this.notificationsQueue.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Message.Equals(message))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void OnNotifClick()
    {
        if (this.currentNotification != null && this.currentNotification.OnClick != null)
        {
            this.currentNotification.OnClick();
        }
    }
}
