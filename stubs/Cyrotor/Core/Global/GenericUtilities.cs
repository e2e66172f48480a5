// Replacement for the framework's GenericUtilities: enum values, rounding, timestamps, safe file moves, string parsing and layer masks.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class GenericUtilities
{
	public static T[] GetEnumValues<T>()
	{
		return (T[])Enum.GetValues(typeof(T));
	}

	public static double GetSystemTimestamp()
	{
		return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
	}

	public static void MoveFileSafe(string source, string destination)
	{
		if (File.Exists(source))
		{
			File.Move(source, destination, true);
		}
	}

	public static float RoundHalfAwayFromZero(float value)
	{
		return (float)Math.Round(value, MidpointRounding.AwayFromZero);
	}

	public static int RoundHalfAwayFromZeroToInt(float value)
	{
		return (int)Math.Round(value, MidpointRounding.AwayFromZero);
	}

	public static Vector3 StringToVector3(string value)
	{
		string[] parts = value.Trim('(', ')', ' ').Split(',');
		return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
	}

	public static LayerMask GetLayerMask(string[] layerNames)
	{
		int mask = 0;
		foreach (string layerName in layerNames)
		{
			int layer = LayerMask.NameToLayer(layerName);
			if (layer >= 0)
			{
				mask |= 1 << layer;
			}
		}
		return mask;
	}
}
