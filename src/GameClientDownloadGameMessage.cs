public class GameClientDownloadGameMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientDownloadGameMessage()
        : base(GameClientMessageID.DownloadGame)
    {
    }

    #endregion Constructor & Destructor
}
