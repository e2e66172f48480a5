public class GameClientLeaveMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientLeaveMessage()
        : base(GameClientMessageID.LeaveGame)
    {
    }

    #endregion Constructor & Destructor
}
