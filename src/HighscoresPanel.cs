/*
 * Shows a table of highscore rows in either singleplayer or multiplayer mode, chosen by a pair of
 * toggles that are kept with one on and one off. Show and the two click handlers set the toggles
 * and then call RefreshContent. RefreshContent picks the matching list from the user profile,
 * sorts it by score from highest to lowest and rebuilds the rows. Hide and every rebuild first
 * unbind the existing rows.
 */
#region Usings

using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

/// <summary>
/// Panel used to display singleplayer and multiplayer highscores.
/// </summary>
public class HighscoresPanel : GuiPanel
{
    #region Serialized Members

    [SerializeField]
    private AgeTransform scoreTable;

    [SerializeField]
    private AgeControlScrollView scoreScrollView;

    [SerializeField]
    private Transform highScoreItemPfb;

    [SerializeField]
    private AgeControlToggle spToggle;

    [SerializeField]
    private AgeControlToggle mpToggle;

    #endregion

    /// <summary>
    /// Set to -1 whenever the panel hides; nothing in this class reads it.
    /// </summary>
    public double LatestHighscoreTime;

    #region Public Methods

    public override void Show(params object[] parameters)
    {
        base.Show(parameters);

        // A bool first parameter chooses the mode, with true meaning multiplayer. Without one, the
        // previous toggle state is kept, and singleplayer is switched on only when neither toggle
        // is on.
        if (parameters.Length > 0 && parameters[0] is bool)
        {
            bool multiplayer = (bool)parameters[0];
            spToggle.State = !multiplayer;
            mpToggle.State = multiplayer;
        }
        else if (!spToggle.State && !mpToggle.State)
        {
            spToggle.State = true;
        }

        this.RefreshContent();
    }

    public override void Hide(bool instant = false)
    {
        // Rows are unbound before the base hide, so none stays bound to highscore data while the
        // panel is hidden.
        this.UnbindHighScoreItems();
        this.LatestHighscoreTime = -1;
        base.Hide(instant);
    }

    public override void RefreshContent()
    {
        base.RefreshContent();

        // Get the high scores
        List<HighscoreData> highscoreList = this.spToggle.State ? UserProfile.Data.HighscoresSP : UserProfile.Data.HighscoresMP;

        // Sort it
        var highscores = highscoreList.OrderByDescending(h => h.Score).ToArray();

        // Rows from the previous mode are unbound before the table is refilled with the newly
        // sorted list.
        this.UnbindHighScoreItems();

        // The table starts from no height before one row per score is reserved from the row
        // prefab; an empty list reserves no rows.
        this.scoreTable.Height = 0;
        this.scoreTable.ReserveChildren(highscores.Length, this.highScoreItemPfb, "HighScoreItem");

        // Refresh the table
        this.scoreTable.RefreshChildrenArray(highscores, this.RefreshHighScoreItem, true, false);
        this.scoreTable.ArrangeChildren();
        // Runs after the rows are arranged, so the scroll view recomputes its position against the
        // rebuilt table.
        this.scoreScrollView.OnPositionRecomputed();
    }

    private void UnbindHighScoreItems()
    {
        var highScoreItems = this.scoreTable.GetChildren<HighscoreItem>(true);

        int numItems = highScoreItems.Count;
        for (int i = 0; i < numItems; ++i)
        {
            highScoreItems[i].Unbind();
        }
    }

    /// <summary>
    /// Per-entry callback used by the table refresh: the row's HighscoreItem is bound to its entry
    /// and redrawn. The index argument is not used.
    /// </summary>
    private void RefreshHighScoreItem(AgeTransform tableItem, HighscoreData highscoreData, int index)
    {
        HighscoreItem highscoreItem = tableItem.GetComponent<HighscoreItem>();
        highscoreItem.Bind(highscoreData);
        highscoreItem.RefreshContent();
    }
    #endregion

    #region UiScripting Callbacks

    /// <summary>
    /// UiScripting setup handler used to show singleplayer highscores.
    /// </summary>
    public void OnSingleplayerButtonClicked(GameObject eventSender)
    {
        // Both click handlers leave exactly one toggle on and then rebuild the table from the
        // matching list.
        this.mpToggle.State = false;
        this.spToggle.State = true;
        this.RefreshContent();
    }

    /// <summary>
    /// UiScripting setup handler used to show multiplayer highscores.
    /// </summary>
    public void OnMultiplayerButtonClicked(GameObject eventSender)
    {
        this.mpToggle.State = true;
        this.spToggle.State = false;
        this.RefreshContent();
    }
    #endregion
}
