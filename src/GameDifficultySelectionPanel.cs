/*
 * Popup for choosing a game difficulty. StartSelection stores one callback, then refreshes and
 * shows the popup. A difficulty button converts its activate data to GameDifficulty, applies it
 * and reports true, while cancel reports false.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GameDifficultySelectionPanel : PopupMenuPanel
{
    private event GameDifficultySelectionPanel.GameDifficultySelectionFinishedHandler OnGameDifficultySelectionFinished;
    
    public delegate void GameDifficultySelectionFinishedHandler(bool selectionConfirmed);
    
    public void StartSelection(GameDifficultySelectionPanel.GameDifficultySelectionFinishedHandler onHeroesSelectionFinished = null)
    {
        // Assigning replaces any earlier callback, so only the latest caller is notified.
        this.OnGameDifficultySelectionFinished = onHeroesSelectionFinished;
        this.RefreshContent();
        this.Show(new object[0]);
    }
    
    private void OnDifficultyButtonClick(GameObject eventSender)
    {
        Dungeon.SetGameDifficulty(eventSender.GetComponent<AgeControlButton>().OnActivateData.ToEnum<GameDifficulty>());
        if (this.OnGameDifficultySelectionFinished != null)
        {
            this.OnGameDifficultySelectionFinished(true);
        }
        this.Hide(false);
    }
    
    /// <summary>
    /// Overlay clicks are ignored, so only a difficulty button or the cancel button closes the
    /// popup.
    /// </summary>
    private void OnOverlayClick()
    {
    }
    
    private void OnCancelButtonClick()
    {
        if (this.OnGameDifficultySelectionFinished != null)
        {
            this.OnGameDifficultySelectionFinished(false);
        }
        this.Hide(false);
    }
}
