public class GameClientRPCMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientRPCMessage()
        : base(GameClientMessageID.RPC)
    {
    }

    public GameClientRPCMessage(RPCProxyName rpcProxyName, float sendingTime, string serializedArgs)
        : base(GameClientMessageID.RPC)
    {
        this.RPCProxyName = rpcProxyName;
        this.SendingTime = sendingTime;
        this.SerializedArgs = serializedArgs;
    }

    #endregion Constructor & Destructor

    #region Properties

    public RPCProxyName RPCProxyName { get; private set; }

    public float SendingTime { get; private set; }

    public string SerializedArgs { get; private set; }

    #endregion Properties

    #region Methods

    protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((int)this.RPCProxyName);
        writer.Write(this.SendingTime);
        writer.Write(this.SerializedArgs);
    }

    protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
    {
        base.Unpack(reader);
        this.RPCProxyName = (RPCProxyName)reader.ReadInt32();
        this.SendingTime = reader.ReadSingle();
        this.SerializedArgs = reader.ReadString();
    }

    #endregion Methods
}
