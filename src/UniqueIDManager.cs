/*
 * Static registry that hands out integer IDs for objects, per category, and resolves them back.
 * IDs are 1-based positions in a per-category list: registering appends, unregistering nulls the
 * slot without reusing it, and lookups check the category, range and slot before returning. Type
 * IDs come from parsing a type's full name into the UniqueIDType enum. After ResetIDs,
 * unregistering is a no-op until the next registration.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class UniqueIDManager
{
	/// <summary>
	/// Number of live registrations across all categories: it goes up on registering, down on a
	/// successful unregister, and back to zero on reset.
	/// </summary>
	public static int RegisteredCount
	{
		get;
		private set;
	}

	public static int GetTypeID(Type type)
	{
		// Type.ToString yields the full name, including any namespace, which is then parsed as a
		// UniqueIDType member.
		string typeName = type.ToString();
		return UniqueIDManager.GetTypeID(typeName);
	}

	public static int GetTypeID(string typeName)
	{
		return UniqueIDManager.GetTypeIDByName(typeName);
	}

	public static UniqueIDType GetTypeEnum(Type type)
	{
		string typeName = type.ToString();
		return UniqueIDManager.GetTypeEnum(typeName);
	}

	public static UniqueIDType GetTypeEnum(string typeName)
	{
		UniqueIDType result;
		// Any parse failure is logged and mapped to INVALID_TYPE instead of being thrown.
		try
		{
			result = typeName.ToEnum<UniqueIDType>();
		}
		catch
		{
			Diagnostics.LogError("UniqueIDType.{0} not defined!", new object[]
			{
				typeName
			});
			result = UniqueIDType.INVALID_TYPE;
		}
		return result;
	}

	public static int GetTypeIDByName(string typeName)
	{
		UniqueIDType typeEnum = UniqueIDManager.GetTypeEnum(typeName);
		return (int)typeEnum;
	}

	/// <summary>
	/// The ID is the list count after appending, so the first object in a category gets 1. Nulled
	/// slots are never reused, so IDs stay unique until ResetIDs; registering the same object twice
	/// gives it two IDs.
	/// </summary>
	public static int RequestUniqueID(object obj, StaticString category)
	{
		if (!UniqueIDManager.uniqueIDObjectsByCategory.ContainsKey(category))
		{
			UniqueIDManager.uniqueIDObjectsByCategory[category] = new List<object>();
		}
		UniqueIDManager.uniqueIDObjectsByCategory[category].Add(obj);
		UniqueIDManager.RegisteredCount++;
		UniqueIDManager.reset = false;
		return UniqueIDManager.uniqueIDObjectsByCategory[category].Count;
	}

	public static void UnregisterUniqueID(StaticString category, int ID)
	{
		// After ResetIDs and before any new registration, releases of old IDs are ignored instead
		// of being logged as errors against the cleared table.
		if (UniqueIDManager.reset)
		{
			return;
		}
		if (!UniqueIDManager.uniqueIDObjectsByCategory.ContainsKey(category))
		{
			Diagnostics.LogError("UniqueIDManager.UnregisterUniqueID: {0} category never used!", new object[]
			{
				category
			});
			return;
		}
		// Example: a category with 3 entries accepts IDs up to 3 and rejects 4; the slot index is
		// ID - 1.
		if (UniqueIDManager.uniqueIDObjectsByCategory[category].Count < ID)
		{
			Diagnostics.LogError("UniqueIDManager.UnregisterUniqueID: {0} ID out or range for {1} category!", new object[]
			{
				ID,
				category
			});
			return;
		}
		if (UniqueIDManager.uniqueIDObjectsByCategory[category][ID - 1] == null)
		{
			Diagnostics.LogError("UniqueIDManager.UnregisterUniqueID: {1}#{0} is already null (==)!", new object[]
			{
				ID,
				category
			});
			return;
		}
		// Equals(null) also catches destroyed Unity objects, which compare equal to null through
		// their overridden Equals even though the reference is not null.
		if (UniqueIDManager.uniqueIDObjectsByCategory[category][ID - 1].Equals(null))
		{
			Diagnostics.LogError("UniqueIDManager.UnregisterUniqueID: {1}#{0} is already null (Equals)!", new object[]
			{
				ID,
				category
			});
			return;
		}
		UniqueIDManager.uniqueIDObjectsByCategory[category][ID - 1] = null;
		UniqueIDManager.RegisteredCount--;
	}

	public static T Get<T>(int uniqueID) where T : Component
	{
		Type type = typeof(T);
		string typeName = type.ToString();
		// The category key is the enum's numeric value as text, not the type name, so
		// registrations must use that same string to be found here.
		StaticString category = UniqueIDManager.GetTypeID(typeName).ToString();
		return UniqueIDManager.Get(category, uniqueID) as T;
	}

	/// <summary>
	/// Each failure path returns null with a matching error code and logs only when logError is
	/// true; valid IDs run from 1 to the category's count.
	/// </summary>
	public static object GetObject(StaticString category, int uniqueID, out UniqueIDGetError error, bool logError = true)
	{
		if (!UniqueIDManager.uniqueIDObjectsByCategory.ContainsKey(category))
		{
			if (logError)
			{
				Diagnostics.LogError("Unable to find unique ID {0} of category {1}: category never used", new object[]
				{
					uniqueID,
					category
				});
			}
			error = UniqueIDGetError.CategoryNeverUsed;
			return null;
		}
		if (UniqueIDManager.uniqueIDObjectsByCategory[category] == null)
		{
			if (logError)
			{
				Diagnostics.LogError("Unable to find unique ID {0} of category {1}: category is empty", new object[]
				{
					uniqueID,
					category
				});
			}
			error = UniqueIDGetError.CategoryIsNull;
			return null;
		}
		if (UniqueIDManager.uniqueIDObjectsByCategory[category].Count < uniqueID || uniqueID <= 0)
		{
			if (logError)
			{
				Diagnostics.LogError("Unable to find unique ID {0} of category {1}: ID is out of range", new object[]
				{
					uniqueID,
					category
				});
			}
			error = UniqueIDGetError.IDOutOfRange;
			return null;
		}
		if (UniqueIDManager.uniqueIDObjectsByCategory[category][uniqueID - 1] == null)
		{
			if (logError)
			{
				Diagnostics.LogError("Unable to find unique ID {0} of category {1}: object is now null(==)", new object[]
				{
					uniqueID,
					category
				});
			}
			error = UniqueIDGetError.ObjectIsNull;
			return null;
		}
		if (UniqueIDManager.uniqueIDObjectsByCategory[category][uniqueID - 1].Equals(null))
		{
			if (logError)
			{
				Diagnostics.LogError("Unable to find unique ID {0} of category {1}: object is now null (Equals)", new object[]
				{
					uniqueID,
					category
				});
			}
			error = UniqueIDGetError.ObjectIsNull;
			return null;
		}
		if (object.ReferenceEquals(UniqueIDManager.uniqueIDObjectsByCategory[category][uniqueID - 1], null))
		{
			if (logError)
			{
				Diagnostics.LogError("Unable to find unique ID {0} of category {1}: object is now null (ReferenceEquals)", new object[]
				{
					uniqueID,
					category
				});
			}
			error = UniqueIDGetError.ObjectIsNull;
			return null;
		}
		error = UniqueIDGetError.NoError;
		return UniqueIDManager.uniqueIDObjectsByCategory[category][uniqueID - 1];
	}

	public static object GetObject(StaticString category, int uniqueID)
	{
		UniqueIDGetError uniqueIDGetError;
		return UniqueIDManager.GetObject(category, uniqueID, out uniqueIDGetError, true);
	}

	public static Component Get(StaticString category, int uniqueID, out UniqueIDGetError error, bool logError = true)
	{
		// An object that is not a Component comes back as null while the error still reads
		// NoError, because the cast happens after the lookup.
		return UniqueIDManager.GetObject(category, uniqueID, out error, logError) as Component;
	}

	public static Component Get(StaticString category, int uniqueID)
	{
		return UniqueIDManager.GetObject(category, uniqueID) as Component;
	}

	public static void ResetIDs()
	{
		UniqueIDManager.uniqueIDObjectsByCategory.Clear();
		UniqueIDManager.reset = true;
		UniqueIDManager.RegisteredCount = 0;
	}

	private static Dictionary<StaticString, List<object>> uniqueIDObjectsByCategory = new Dictionary<StaticString, List<object>>();

	private static bool reset = true;
}
