using System.IO;
using System.Net;
using Cyrotor.Unity.Game.Orders;


public abstract class Order : Cyrotor.Unity.Game.Orders.Order
{
    public Order(int empireIndex)
    {
        this.EmpireIndex = empireIndex;
    }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Shared)]
    public int EmpireIndex { get; private set; }

    /// <summary>
    /// Packs the data in the packet to a binary format.
    /// </summary>
    /// <param name="writer">The BinaryWriter stream used to write the data.</param>
    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
		// EmpireIndex is written big-endian after the base fields. Unpack must read the fields in
		// the same order, so 1 goes on the wire as 00 00 00 01.
		writer.Write(IPAddress.HostToNetworkOrder(EmpireIndex));
    }

    /// <summary>
    /// Unpacks the data in this packet that is coded in a binary format.
    /// </summary>
    /// <param name="reader">The BinaryReader stream used to read the data.</param>
    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
		EmpireIndex = IPAddress.NetworkToHostOrder(reader.ReadInt32());
    }
}
