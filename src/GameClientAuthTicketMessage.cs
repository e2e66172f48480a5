public class GameClientAuthTicketMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientAuthTicketMessage()
        : base(GameClientMessageID.AuthTicket)
    {
    }

    public GameClientAuthTicketMessage(byte[] ticket)
        : base(GameClientMessageID.AuthTicket)
    {
        this.Length = ticket.Length;
        this.Ticket = ticket;
    }

    #endregion Constructor & Destructor

    #region Properties

    public int Length { get; private set; }

    public byte[] Ticket { get; private set; }

    #endregion Properties

    #region Methods

    protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.Length);
        writer.Write(this.Ticket);
    }

    protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
    {
        base.Unpack(reader);
        this.Length = reader.ReadInt32();
        this.Ticket = reader.ReadBytes(this.Length);
    }

    #endregion Methods
}
