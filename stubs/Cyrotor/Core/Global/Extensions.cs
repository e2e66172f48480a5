// Replacement for the framework's extension methods: collections drawn with RandomGenerator, rounding, enums, vectors and scene objects.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
	public static void AssertKeyDefined<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
	{
		if (!dictionary.ContainsKey(key))
		{
			dictionary.Add(key, defaultValue);
		}
	}

	public static string DurationToString(this float seconds, string format)
	{
		TimeSpan duration = TimeSpan.FromSeconds(seconds);
		return format.Replace("HH", ((int)duration.TotalHours).ToString("00")).Replace("mm", duration.Minutes.ToString("00")).Replace("ss", duration.Seconds.ToString("00"));
	}

	public static T GetRandom<T>(this IList<T> list)
	{
		return list.Count == 0 ? default(T) : list[RandomGenerator.RangeInt(0, list.Count)];
	}

	public static T GetWeightedRandom<T>(this Dictionary<T, float> weightedElements)
	{
		return new List<T>(weightedElements.Keys).GetWeightedRandom(element => weightedElements[element]);
	}

	public static T GetWeightedRandom<T>(this List<T> list, Func<T, float> weightSelector)
	{
		float total = 0f;
		foreach (T element in list)
		{
			total += Math.Max(0f, weightSelector(element));
		}
		float draw = RandomGenerator.RangeFloat(0f, total);
		foreach (T element in list)
		{
			float weight = Math.Max(0f, weightSelector(element));
			if (weight > 0f && draw < weight)
			{
				return element;
			}
			draw -= weight;
		}
		return list.FindLast(element => weightSelector(element) > 0f);
	}

	public static T PullAt<T>(this List<T> list, int index)
	{
		T element = list[index];
		list.RemoveAt(index);
		return element;
	}

	public static T PullRandom<T>(this List<T> list)
	{
		return list.Count == 0 ? default(T) : list.PullAt(RandomGenerator.RangeInt(0, list.Count));
	}

	public static float RoundHalfAwayFromZero(this float value)
	{
		return GenericUtilities.RoundHalfAwayFromZero(value);
	}

	public static int RoundHalfAwayFromZeroToInt(this float value)
	{
		return GenericUtilities.RoundHalfAwayFromZeroToInt(value);
	}

	public static float RoundWithDecimals(this float value, int decimals)
	{
		return (float)Math.Round(value, decimals, MidpointRounding.AwayFromZero);
	}

	public static float RoundWithDecimals(this double value, int decimals)
	{
		return (float)Math.Round(value, decimals, MidpointRounding.AwayFromZero);
	}

	public static T ToEnum<T>(this string value)
	{
		return (T)Enum.Parse(typeof(T), value, true);
	}

	public static T ToEnum<T>(this int value)
	{
		return (T)Enum.ToObject(typeof(T), value);
	}

	public static string GetScenePath(this Component component)
	{
		string path = component.name;
		for (Transform parent = component.transform.parent; parent != null; parent = parent.parent)
		{
			path = parent.name + "/" + path;
		}
		return path;
	}

	public static Vector3 RoundHalfAwayFromZero(this Vector3 value)
	{
		return new Vector3(value.x.RoundHalfAwayFromZero(), value.y.RoundHalfAwayFromZero(), value.z.RoundHalfAwayFromZero());
	}

	public static Vector3 DivideBy(this Vector3 value, Vector3 divisor)
	{
		return new Vector3(value.x / divisor.x, value.y / divisor.y, value.z / divisor.z);
	}

	public static Vector3 MultiplyBy(this Vector3 value, Vector3 factor)
	{
		return Vector3.Scale(value, factor);
	}

	public static Vector2 RemoveDiagonals(this Vector2 value)
	{
		return Mathf.Abs(value.x) >= Mathf.Abs(value.y) ? new Vector2(value.x, 0f) : new Vector2(0f, value.y);
	}

	public static Transform[] GetChildren(this Transform transform)
	{
		Transform[] children = new Transform[transform.childCount];
		for (int i = 0; i < children.Length; i++)
		{
			children[i] = transform.GetChild(i);
		}
		return children;
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform.GetChildren())
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	public static void SetStaticRecursively(this GameObject gameObject, bool isStatic)
	{
		gameObject.isStatic = isStatic;
		foreach (Transform child in gameObject.transform.GetChildren())
		{
			child.gameObject.SetStaticRecursively(isStatic);
		}
	}

	public static bool ContainLayer(this LayerMask mask, int layer)
	{
		return (mask & (1 << layer)) != 0;
	}

	public static bool IsCastingShadows(this Renderer renderer)
	{
		return renderer.castShadows;
	}

	public static void SetShadowCasting(this Renderer renderer, bool castShadows)
	{
		renderer.castShadows = castShadows;
	}

	public static int GetNameHash(this AnimatorStateInfo stateInfo)
	{
		return stateInfo.nameHash;
	}
}
