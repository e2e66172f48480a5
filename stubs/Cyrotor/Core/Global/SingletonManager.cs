// Replacement for the framework's SingletonManager: scene singletons by type, registered or else found in the scene.
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class SingletonManager
{
	private static readonly Dictionary<Type, Component> instances = new Dictionary<Type, Component>();

	public static T Get<T>(bool throwOnError = true) where T : class
	{
		return SingletonManager.Get(typeof(T), throwOnError) as T;
	}

	public static Component Get(Type type, bool throwOnError)
	{
		Component instance;
		if (SingletonManager.instances.TryGetValue(type, out instance) && instance != null)
		{
			return instance;
		}
		instance = null;
		foreach (UnityEngine.Object candidate in UnityEngine.Object.FindObjectsOfType(type))
		{
			instance = instance ?? candidate as Component;
		}
		if (instance != null)
		{
			SingletonManager.instances[type] = instance;
		}
		else if (throwOnError)
		{
			Diagnostics.LogError("[SingletonManager] No instance of {0}.", type.Name);
		}
		return instance;
	}

	public static void RegisterInstance(Component instance, Type type = null)
	{
		if (instance != null)
		{
			SingletonManager.instances[type ?? instance.GetType()] = instance;
		}
	}

	internal static void UnregisterInstance(Component instance)
	{
		foreach (KeyValuePair<Type, Component> pair in new List<KeyValuePair<Type, Component>>(SingletonManager.instances))
		{
			if (pair.Value == instance)
			{
				SingletonManager.instances.Remove(pair.Key);
			}
		}
	}
}
