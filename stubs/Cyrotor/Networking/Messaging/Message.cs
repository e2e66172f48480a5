// Replacement for the framework's messages: a message is identified by its ID and packs itself into a packet.
using System.IO;

namespace Cyrotor.Unity.Messaging
{
	public interface IMessage
	{
		short ID { get; }
	}

	public class Message : IMessage
	{
		public Message(short id)
		{
			this.ID = id;
		}

		public short ID { get; private set; }

		internal byte[] ToPacket()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(this.ID);
					this.Pack(writer);
					writer.Flush();
					return stream.ToArray();
				}
			}
		}

		internal void FromPacket(byte[] packet)
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(packet)))
			{
				reader.ReadInt16();
				this.Unpack(reader);
			}
		}

		protected virtual void Pack(BinaryWriter writer)
		{
		}

		protected virtual void Unpack(BinaryReader reader)
		{
		}
	}

	// Writes a missing string as an empty one.
	public class BinaryWriter : System.IO.BinaryWriter
	{
		public BinaryWriter(Stream output) : base(output)
		{
		}

		public override void Write(string value)
		{
			base.Write(value ?? string.Empty);
		}
	}

	public class BinaryReader : System.IO.BinaryReader
	{
		public BinaryReader(Stream input) : base(input)
		{
		}
	}
}
