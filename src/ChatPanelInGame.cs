/*
 * In-game chat panel whose height switches between 574 (maximized) and 120 (minimized) units
 * according to a toggle. The height is multiplied by the UI upscale factor and re-laid out after
 * each change.
 */
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class ChatPanelInGame : ChatPanel
{
    public const float ChatBubbleDuration = 6f;

    public AgeControlToggle MaximizeToggle;

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        // Applied once after load, so the initial height matches the toggle's state.
        this.OnSwitchMaximizeToggle();
    }

    private void OnSwitchMaximizeToggle()
    {
        if (this.MaximizeToggle.State)
        {
            // Example: an upscale factor of 1.5 gives a maximized height of 574 × 1.5 = 861.
            this.AgeTransform.Height = ChatPanelInGame.MaximizedHeight * AgeUtils.CurrentUpscaleFactor();
        }
        else
        {
            this.AgeTransform.Height = ChatPanelInGame.MinimizedHeight * AgeUtils.CurrentUpscaleFactor();
        }

        this.OnResized();
    }

    private void OnApplyHighDefinition(float scale)
    {
        // Reapplies the current height when the high-definition scale changes.
        this.OnSwitchMaximizeToggle();
    }

    public const float MaximizedHeight = 574f;

    public const float MinimizedHeight = 120f;
}
