// Replacement for the framework's game orders: the order base (serial and ticket packed) and the order processors.
using System;
using System.IO;
using System.Reflection;

namespace Cyrotor.Unity.Game.Orders
{
	public enum PostOrderResponse
	{
		NoTicketRaised,
		NotProcessed,
		PreprocessFailed,
		Processed,
	}

	public class Order
	{
		public enum Control
		{
			Shared,
		}

		public ulong Serial { get; set; }

		public ulong TicketNumber { get; set; }

		public virtual void Pack(BinaryWriter writer)
		{
			writer.Write(this.Serial);
			writer.Write(this.TicketNumber);
		}

		public virtual void Unpack(BinaryReader reader)
		{
			this.Serial = reader.ReadUInt64();
			this.TicketNumber = reader.ReadUInt64();
		}

		public class FlowAttribute : Attribute
		{
			public FlowAttribute(object control)
			{
				this.Control = control;
			}

			public object Control { get; private set; }
		}
	}

	public class OrderProcessorAttribute : Attribute
	{
		public OrderProcessorAttribute(Type orderType, string preprocessMethodName)
		{
			this.OrderType = orderType;
			this.PreprocessMethodName = preprocessMethodName;
		}

		public Type OrderType { get; private set; }

		public string PreprocessMethodName { get; private set; }
	}

	public class OrderProcessorInfo
	{
		private object gameInterface;

		private MethodInfo preprocessMethod;

		public void Initialize(object gameInterface, OrderProcessorAttribute attribute)
		{
			this.gameInterface = gameInterface;
			this.preprocessMethod = gameInterface.GetType().GetMethod(attribute.PreprocessMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		public bool Preprocess(Order order)
		{
			return this.preprocessMethod == null || (bool)this.preprocessMethod.Invoke(this.gameInterface, new object[] { order });
		}
	}
}
