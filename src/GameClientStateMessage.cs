/// <summary>
/// Message with ID State that carries a type's assembly-qualified name. Pack writes the name after
/// the base fields and Unpack reads it back at the same point, so the two must change together. The
/// parameterless constructor leaves the name null until Unpack fills it.
/// </summary>
public class GameClientStateMessage : GameClientMessage
{
    #region Constructor & Destructor

    public GameClientStateMessage()
        : base(GameClientMessageID.State)
    {
    }

    public GameClientStateMessage(System.Type type)
        : base(GameClientMessageID.State)
    {
        this.AssemblyQualifiedName = type.AssemblyQualifiedName;
    }

    #endregion Constructor & Destructor

    #region Properties

    public string AssemblyQualifiedName { get; private set; }

    #endregion Properties

    #region Methods

    protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.AssemblyQualifiedName);
    }

    protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
    {
        base.Unpack(reader);
        this.AssemblyQualifiedName = reader.ReadString();
    }

    #endregion Methods
}
