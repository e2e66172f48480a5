// Replacement for WyrmTale's JSON: named fields written and read with System.Text.Json (arrays read back as List<object>, other values as their text)
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace WyrmTale
{
	public class JSON
	{
		private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

		public object this[string fieldName]
		{
			set { this.fields[fieldName] = value; }
		}

		public string serialized
		{
			get
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
					{
						writer.WriteStartObject();
						foreach (KeyValuePair<string, object> entry in this.fields)
						{
							writer.WritePropertyName(entry.Key);
							JSON.Write(writer, entry.Value);
						}
						writer.WriteEndObject();
					}
					return Encoding.UTF8.GetString(stream.ToArray());
				}
			}
			set
			{
				this.fields.Clear();
				using (JsonDocument document = JsonDocument.Parse(value))
				{
					foreach (JsonProperty property in document.RootElement.EnumerateObject())
					{
						this.fields[property.Name] = JSON.Read(property.Value);
					}
				}
			}
		}

		public T[] ToArray<T>(string fieldName)
		{
			return ((List<object>)this.fields[fieldName]).ConvertAll(value => (T)value).ToArray();
		}

		private static void Write(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null:
					writer.WriteNullValue();
					break;
				case string text:
					writer.WriteStringValue(text);
					break;
				case bool flag:
					writer.WriteBooleanValue(flag);
					break;
				case float number:
					writer.WriteNumberValue(number);
					break;
				case double number:
					writer.WriteNumberValue(number);
					break;
				case int or long or short or uint or ushort or byte or sbyte:
					writer.WriteNumberValue(System.Convert.ToInt64(value));
					break;
				case IEnumerable items:
					writer.WriteStartArray();
					foreach (object item in items)
					{
						JSON.Write(writer, item);
					}
					writer.WriteEndArray();
					break;
				default:
					writer.WriteStringValue(value.ToString());
					break;
			}
		}

		private static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Array:
					List<object> items = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						items.Add(JSON.Read(item));
					}
					return items;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					int integer;
					long longInteger;
					if (element.TryGetInt32(out integer))
					{
						return integer;
					}
					if (element.TryGetInt64(out longInteger))
					{
						return longInteger;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
