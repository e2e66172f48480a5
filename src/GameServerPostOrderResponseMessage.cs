/*
 * Carries one order and the server's PostOrderResponse in a single message. Pack writes the base
 * header, then the order's runtime assembly-qualified type name, then the order's own payload,
 * then the response as an int. Unpack reads in the same order: it resolves the name to a type,
 * creates an instance without running any constructor, and lets that order read its own fields. A
 * missing order is sent as an empty name, which Unpack treats as "no order".
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Cyrotor.Unity.Game.Orders;

public class GameServerPostOrderResponseMessage : GameServerMessage
{
    public GameServerPostOrderResponseMessage() : base(GameServerMessageID.PostOrderResponse)
    {
    }

    public GameServerPostOrderResponseMessage(Order order, PostOrderResponse result) : base(GameServerMessageID.PostOrderResponse)
    {
        this.Order = order;
        this.Response = result;
    }

    public Order Order
    {
        get;
        private set;
    }

    public PostOrderResponse Response
    {
        get;
        private set;
    }

    protected override void Pack(Cyrotor.Unity.Messaging.BinaryWriter writer)
    {
        base.Pack(writer);
        if (this.Order != null)
        {
            string assemblyQualifiedName = this.Order.GetType().AssemblyQualifiedName;
            writer.Write(assemblyQualifiedName);
            if (!string.IsNullOrEmpty(assemblyQualifiedName))
            {
                // The order payload is written only after a non-empty type name, because Unpack
                // reads a payload only when the name it reads is non-empty.
                this.Order.Pack(writer);
            }
        }
        else
        {
            writer.Write(string.Empty);
        }

        writer.Write((int)Response);
    }

    protected override void Unpack(Cyrotor.Unity.Messaging.BinaryReader reader)
    {
        base.Unpack(reader);
        string assemblyQualifiedName = reader.ReadString();
        if (!string.IsNullOrEmpty(assemblyQualifiedName))
        {
            try
            {
                Type type = Type.GetType(assemblyQualifiedName);
                // If the name does not resolve, or the type is not an Order, no instance is
                // created and Order keeps whatever value it had.
                if (type != null && typeof(Order).IsAssignableFrom(type))
                {
                    // GetUninitializedObject skips constructors and field initializers, so the
                    // order's Unpack must set every field it relies on.
                    this.Order = FormatterServices.GetUninitializedObject(type) as Order;
                    if (this.Order != null)
                    {
                        this.Order.Unpack(reader);
                    }
                }
            }
            catch
            {
                // Clearing Order before rethrowing leaves no half-read order on the message.
                this.Order = null;
                throw;
            }
        }

        // The response is read last, matching Pack, which writes it after the order.
        Response = (PostOrderResponse)reader.ReadInt32();
    }
}
