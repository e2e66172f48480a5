// Replacement for the framework's StaticString: an immutable name compared by value, readable as XML text.
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cyrotor
{
	public class StaticString : IComparable<StaticString>, IXmlSerializable
	{
		private static readonly StaticString empty = new StaticString(string.Empty);

		private string value;

		public StaticString(string value)
		{
			this.value = value ?? string.Empty;
		}

		private StaticString() : this(string.Empty)
		{
		}

		public static StaticString Empty
		{
			get
			{
				return StaticString.empty;
			}
		}

		public static bool IsNullOrEmpty(StaticString value)
		{
			return (object)value == null || value.value.Length == 0;
		}

		public T ToEnum<T>()
		{
			return (T)Enum.Parse(typeof(T), this.value, true);
		}

		public int CompareTo(StaticString other)
		{
			return string.CompareOrdinal(this.value, (object)other == null ? null : other.value);
		}

		public override bool Equals(object obj)
		{
			StaticString other = obj as StaticString;
			return (object)other != null && other.value == this.value;
		}

		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		public override string ToString()
		{
			return this.value;
		}

		public static bool operator ==(StaticString a, StaticString b)
		{
			if ((object)a == null || (object)b == null)
			{
				return (object)a == (object)b;
			}
			return a.value == b.value;
		}

		public static bool operator !=(StaticString a, StaticString b)
		{
			return !(a == b);
		}

		public static implicit operator string(StaticString value)
		{
			return (object)value == null ? null : value.value;
		}

		public static implicit operator StaticString(string value)
		{
			return value == null ? null : new StaticString(value);
		}

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			this.value = reader.ReadElementContentAsString();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteString(this.value);
		}
	}
}
