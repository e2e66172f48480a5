// Replacement for the framework's Registry: typed settings by path ("Settings/Video/VSync"), read from and written to XML files.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Cyrotor.Unity.Framework
{
	public class Registry
	{
		private readonly SortedDictionary<string, string> values = new SortedDictionary<string, string>(StringComparer.Ordinal);

		public string GetValue(StaticString key)
		{
			string value;
			return this.values.TryGetValue(key, out value) ? value : null;
		}

		public T GetValue<T>(StaticString key)
		{
			return this.GetValue<T>(key, default(T));
		}

		public T GetValue<T>(StaticString key, T defaultValue)
		{
			string value = this.GetValue(key);
			if (value == null)
			{
				return defaultValue;
			}
			try
			{
				Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
				if (type.IsEnum)
				{
					return (T)Enum.Parse(type, value, true);
				}
				if (type == typeof(StaticString))
				{
					return (T)(object)new StaticString(value);
				}
				return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
			}
			catch (Exception exception)
			{
				Diagnostics.LogWarning("[Registry] Invalid value '{0}' for '{1}': {2}", value, key, exception.Message);
				return defaultValue;
			}
		}

		public bool TryGetValue(StaticString key, out bool value)
		{
			value = false;
			string text = this.GetValue(key);
			return text != null && bool.TryParse(text, out value);
		}

		public void SetValue<T>(StaticString key, T value)
		{
			this.values[key] = value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public IEnumerable<StaticString> FindAllKeys(Func<object, bool> predicate)
		{
			return this.values.Keys.Where(key => predicate(key)).Select(key => new StaticString(key)).ToList();
		}

		public void Export(string path)
		{
			XElement root = new XElement("Registry");
			foreach (KeyValuePair<string, string> pair in this.values.Where(pair => pair.Value.Length > 0))
			{
				XElement element = root;
				foreach (string name in pair.Key.Split('/').Select(XmlConvert.EncodeLocalName))
				{
					XElement child = element.Element(name);
					if (child == null)
					{
						child = new XElement(name);
						element.Add(child);
					}
					element = child;
				}
				element.Value = pair.Value;
			}
			root.Save(path);
			Diagnostics.Log("[Registry] Exported to {0}.", path);
		}

		internal void Import(string path)
		{
			if (!File.Exists(path))
			{
				return;
			}
			foreach (XElement leaf in XDocument.Load(path).Root.Descendants().Where(element => !element.HasElements))
			{
				this.values[string.Join("/", leaf.AncestorsAndSelf().Reverse().Skip(1).Select(element => XmlConvert.DecodeName(element.Name.LocalName)))] = leaf.Value;
			}
		}
	}
}
