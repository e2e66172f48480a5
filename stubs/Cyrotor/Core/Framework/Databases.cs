// Replacement for the framework's datatables: elements read from the XML files under Public/, keyed by Name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public interface IDatatableElement
	{
	}

	public interface IDatabase<T>
	{
		T GetValue(StaticString name);

		T[] GetValues();

		bool TryGetValue(StaticString name, out T value);
	}

	public class Databases
	{
		private static readonly Dictionary<Type, object> databases = new Dictionary<Type, object>();

		private static string publicDirectory;

		internal static string PublicDirectory
		{
			get
			{
				if (Databases.publicDirectory == null)
				{
					Databases.publicDirectory = Environment.GetEnvironmentVariable("DUNGEONS_PUBLIC_DIR");
					for (DirectoryInfo directory = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(Databases.publicDirectory) && directory != null; directory = directory.Parent)
					{
						if (Directory.Exists(Path.Combine(directory.FullName, "Public")))
						{
							Databases.publicDirectory = Path.Combine(directory.FullName, "Public");
						}
					}
					Databases.publicDirectory = Databases.publicDirectory ?? "Public";
				}
				return Databases.publicDirectory;
			}
		}

		public static IDatabase<T> GetDatabase<T>(bool warnIfEmpty = true)
		{
			object database;
			if (!Databases.databases.TryGetValue(typeof(T), out database))
			{
				database = new Database<T>();
				Databases.databases.Add(typeof(T), database);
				if (warnIfEmpty && ((Database<T>)database).GetValues().Length == 0)
				{
					Diagnostics.LogWarning("[Databases] No {0} element found under {1}.", typeof(T).Name, Databases.PublicDirectory);
				}
			}
			return (IDatabase<T>)database;
		}

		internal static object ReadObject(XElement element, Type type)
		{
			object target = Activator.CreateInstance(type, true);
			for (Type declaring = type; declaring != null && declaring != typeof(object); declaring = declaring.BaseType)
			{
				foreach (MemberInfo member in declaring.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					PropertyInfo property = member as PropertyInfo;
					FieldInfo field = member as FieldInfo;
					bool writable = (property != null && property.GetSetMethod(true) != null && property.GetIndexParameters().Length == 0) || (field != null && !field.IsInitOnly);
					if (writable && !member.IsDefined(typeof(XmlIgnoreAttribute), true))
					{
						Type memberType = property != null ? property.PropertyType : field.FieldType;
						object value = Databases.ReadMember(element, member, memberType);
						if (value != null && property != null)
						{
							property.SetValue(target, value);
						}
						else if (value != null)
						{
							field.SetValue(target, value);
						}
					}
				}
			}
			return target;
		}

		private static object ReadMember(XElement element, MemberInfo member, Type memberType)
		{
			XmlAttributeAttribute attribute = member.GetCustomAttribute<XmlAttributeAttribute>(true);
			if (attribute != null)
			{
				XAttribute xmlAttribute = element.Attribute(string.IsNullOrEmpty(attribute.AttributeName) ? member.Name : attribute.AttributeName);
				return xmlAttribute == null ? null : Databases.Convert(xmlAttribute.Value, memberType);
			}
			Type itemType = memberType.IsArray ? memberType.GetElementType() : (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(List<>) ? memberType.GetGenericArguments()[0] : null);
			Dictionary<string, Type> types = new Dictionary<string, Type>();
			foreach (XmlElementAttribute elementAttribute in member.GetCustomAttributes<XmlElementAttribute>(true))
			{
				types[string.IsNullOrEmpty(elementAttribute.ElementName) ? member.Name : elementAttribute.ElementName] = elementAttribute.Type ?? itemType ?? memberType;
			}
			IEnumerable<XElement> children = element.Elements();
			if (types.Count == 0)
			{
				if (itemType == null || Databases.IsSimple(memberType))
				{
					types[member.Name] = memberType;
				}
				else
				{
					XmlArrayAttribute array = member.GetCustomAttribute<XmlArrayAttribute>(true);
					XElement container = element.Element(array == null || string.IsNullOrEmpty(array.ElementName) ? member.Name : array.ElementName);
					if (container == null)
					{
						return null;
					}
					children = container.Elements();
					foreach (XmlArrayItemAttribute item in member.GetCustomAttributes<XmlArrayItemAttribute>(true))
					{
						Type type = item.Type ?? itemType;
						types[string.IsNullOrEmpty(item.ElementName) ? Databases.XmlName(type) : item.ElementName] = type;
					}
					if (types.Count == 0)
					{
						types[Databases.XmlName(itemType)] = itemType;
					}
				}
			}
			if (itemType == null || Databases.IsSimple(memberType) || types.Values.Contains(memberType))
			{
				XElement child = children.FirstOrDefault(candidate => types.ContainsKey(candidate.Name.LocalName));
				return child == null ? null : Databases.ReadValue(child, types[child.Name.LocalName]);
			}
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
			foreach (XElement child in children.Where(candidate => types.ContainsKey(candidate.Name.LocalName)))
			{
				list.Add(Databases.ReadValue(child, types[child.Name.LocalName]));
			}
			if (!memberType.IsArray)
			{
				return list;
			}
			Array result = Array.CreateInstance(itemType, list.Count);
			list.CopyTo(result, 0);
			return result;
		}

		private static object ReadValue(XElement element, Type type)
		{
			return Databases.IsSimple(type) ? Databases.Convert(element.Value, type) : Databases.ReadObject(element, type);
		}

		private static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(StaticString) || type == typeof(decimal);
		}

		private static object Convert(string value, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
			{
				return value;
			}
			if (type == typeof(StaticString))
			{
				return new StaticString(value);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, value.Trim(), true);
			}
			if (type == typeof(bool))
			{
				return value.Trim() == "1" || bool.Parse(value.Trim());
			}
			return System.Convert.ChangeType(value.Trim(), type, CultureInfo.InvariantCulture);
		}

		internal static string XmlName(Type type)
		{
			XmlTypeAttribute xmlType = type.GetCustomAttribute<XmlTypeAttribute>(false);
			return xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName) ? xmlType.TypeName : type.Name;
		}

		private class Database<T> : IDatabase<T>
		{
			private readonly Dictionary<StaticString, T> values = new Dictionary<StaticString, T>();

			private readonly List<T> ordered = new List<T>();

			public Database()
			{
				Dictionary<string, Type> types = new Dictionary<string, Type>();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] candidates;
					try
					{
						candidates = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException exception)
					{
						candidates = exception.Types.Where(type => type != null).ToArray();
					}
					foreach (Type type in candidates.Where(type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters))
					{
						types[Databases.XmlName(type)] = type;
					}
				}
				if (types.Count == 0 || !Directory.Exists(Databases.PublicDirectory))
				{
					return;
				}
				foreach (string path in Directory.GetFiles(Databases.PublicDirectory, "*.xml", SearchOption.AllDirectories).OrderBy(path => path, StringComparer.Ordinal))
				{
					XElement root = XDocument.Load(path).Root;
					foreach (XElement element in root.Elements().Where(element => types.ContainsKey(element.Name.LocalName)))
					{
						try
						{
							this.Add((T)Databases.ReadObject(element, types[element.Name.LocalName]), element);
						}
						catch (Exception exception)
						{
							Diagnostics.LogError("[Databases] Cannot read {0} '{1}' in {2}: {3}", element.Name.LocalName, (string)element.Attribute("Name"), path, exception.Message);
						}
					}
				}
			}

			private void Add(T value, XElement element)
			{
				PropertyInfo nameProperty = value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(property => property.Name == "Name");
				object name = nameProperty == null ? null : nameProperty.GetValue(value);
				StaticString key = new StaticString(name != null ? name.ToString() : (string)element.Attribute("Name"));
				if (this.values.ContainsKey(key))
				{
					this.ordered.Remove(this.values[key]);
				}
				this.values[key] = value;
				this.ordered.Add(value);
			}

			public T GetValue(StaticString name)
			{
				T value;
				this.TryGetValue(name, out value);
				return value;
			}

			public T[] GetValues()
			{
				return this.ordered.ToArray();
			}

			public bool TryGetValue(StaticString name, out T value)
			{
				value = default(T);
				return (object)name != null && this.values.TryGetValue(name, out value);
			}
		}
	}
}
