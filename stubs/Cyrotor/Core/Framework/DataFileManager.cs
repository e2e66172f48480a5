// Replacement for the framework's DataFileManager: save data as XML (XmlSerializer) in strings and files, checked by Version.Serial.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Framework
{
	public class DataFileManager
	{
		private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

		public static string SerializeData<T>(T data)
		{
			StringWriter writer = new StringWriter();
			DataFileManager.Serializer(data.GetType()).Serialize(writer, DataFileManager.Stamp(data));
			return writer.ToString();
		}

		public static bool TryDeserializeData<T>(string serializedData, short minSerial, out T data)
		{
			bool isOldSerial;
			return DataFileManager.TryRead(new StringReader(serializedData ?? string.Empty), minSerial, minSerial, out data, out isOldSerial);
		}

		public static bool TryGetDataFromFile<T>(string path, short minSerial, short oldMinSerial, out T data, out bool isOldSerial)
		{
			data = default(T);
			isOldSerial = false;
			if (!File.Exists(path))
			{
				return false;
			}
			using (StreamReader reader = new StreamReader(path))
			{
				return DataFileManager.TryRead(reader, minSerial, oldMinSerial, out data, out isOldSerial);
			}
		}

		public static void WriteDataToFile<T>(string path, T data, bool safe)
		{
			string temporaryPath = safe ? path + ".tmp" : path;
			using (StreamWriter writer = new StreamWriter(temporaryPath))
			{
				DataFileManager.Serializer(data.GetType()).Serialize(writer, DataFileManager.Stamp(data));
			}
			if (safe)
			{
				File.Move(temporaryPath, path, true);
			}
		}

		private static bool TryRead<T>(TextReader reader, short minSerial, short oldMinSerial, out T data, out bool isOldSerial)
		{
			data = default(T);
			isOldSerial = false;
			try
			{
				data = (T)DataFileManager.Serializer(typeof(T)).Deserialize(reader);
			}
			catch (Exception exception)
			{
				Diagnostics.LogWarning("[DataFileManager] Cannot read {0}: {1}", typeof(T).Name, exception.InnerException != null ? exception.InnerException.Message : exception.Message);
				return false;
			}
			FieldInfo field = DataFileManager.VersionField(typeof(T));
			Version version = field == null ? null : (Version)field.GetValue(data);
			int serial = version == null ? 0 : version.Serial;
			isOldSerial = serial < minSerial;
			if (serial < oldMinSerial)
			{
				Diagnostics.LogWarning("[DataFileManager] {0} serial {1} is older than {2}.", typeof(T).Name, serial, oldMinSerial);
				return false;
			}
			return true;
		}

		private static object Stamp(object data)
		{
			FieldInfo field = DataFileManager.VersionField(data.GetType());
			if (field != null)
			{
				Version version = (Version)field.GetValue(data);
				field.SetValue(data, new Version { Serial = version == null ? Application.Version.Serial : version.Serial });
			}
			return data;
		}

		private static FieldInfo VersionField(Type type)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (field.FieldType == typeof(Version))
				{
					return field;
				}
			}
			return null;
		}

		private static XmlSerializer Serializer(Type type)
		{
			XmlSerializer serializer;
			if (!DataFileManager.serializers.TryGetValue(type, out serializer))
			{
				XmlAttributeOverrides overrides = new XmlAttributeOverrides();
				DataFileManager.IgnoreWriteOnly(type, overrides, new HashSet<Type>());
				serializer = new XmlSerializer(type, overrides, new Type[0], new XmlRootAttribute("Data"), null);
				DataFileManager.serializers.Add(type, serializer);
			}
			return serializer;
		}

		// A public property whose getter or setter is private (a setter kept for old files, a datatable value) is left out: .NET's generated serializer cannot read it.
		private static void IgnoreWriteOnly(Type type, XmlAttributeOverrides overrides, HashSet<Type> seen)
		{
			if (type.IsArray || type.IsGenericType)
			{
				foreach (Type part in type.IsArray ? new Type[] { type.GetElementType() } : type.GetGenericArguments())
				{
					DataFileManager.IgnoreWriteOnly(part, overrides, seen);
				}
				return;
			}
			if (type.Assembly == typeof(object).Assembly || !seen.Add(type))
			{
				return;
			}
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if ((property.GetGetMethod() == null || (property.CanWrite && property.GetSetMethod() == null)) && overrides[property.DeclaringType, property.Name] == null)
				{
					overrides.Add(property.DeclaringType, property.Name, new XmlAttributes { XmlIgnore = true });
				}
				DataFileManager.IgnoreWriteOnly(property.PropertyType, overrides, seen);
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				DataFileManager.IgnoreWriteOnly(field.FieldType, overrides, seen);
			}
		}
	}
}
