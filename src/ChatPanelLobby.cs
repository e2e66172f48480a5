using Cyrotor;

public class ChatPanelLobby : ChatPanel
{
    /// <summary>
    /// Lobby chat is available when the game selection panel is set to multiplayer, and otherwise
    /// only when a multiplayer network session exists.
    /// </summary>
    protected override bool IsChatSystemAvailable()
    {
        var gameSelectionPanel = SingletonManager.Get<GameSelectionPanel>(throwOnError: true);
        if (gameSelectionPanel.IsMultiplayer)
        {
            return true;
        }

        return base.IsChatSystemAvailable();
    }
}
