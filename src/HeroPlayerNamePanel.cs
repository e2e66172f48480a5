using UnityEngine;

/// <summary>
/// Old UI panel for player name
/// </summary>
public class HeroPlayerNamePanel : GuiPanel
{
    /// <summary>
    /// A reference to the label that display the player name
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel playerNameLabel;

    /// <summary>
    /// Requires a GameToScreenPositionSync on the same object. The offset is yOffset world units
    /// straight up.
    /// </summary>
    public void DisplayPlayerName(string playerName, float yOffset)
    {
        this.playerNameLabel.Text = playerName;
        this.GetComponent<GameToScreenPositionSync>().WorldOffset = yOffset * Vector3.up;
        Show();
    }
}
