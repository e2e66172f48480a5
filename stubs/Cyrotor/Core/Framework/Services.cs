// Replacement for the framework's services: a registry of service objects by interface, and the managers that bind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	public interface IService
	{
	}

	public class ServiceAttribute : Attribute
	{
	}

	public class Services
	{
		private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public static void AddService<T>(T service)
		{
			Services.services[typeof(T)] = service;
			Diagnostics.Log("[Services] {0} is available ({1}).", typeof(T).Name, service == null ? "null" : service.GetType().Name);
		}

		public static T GetService<T>()
		{
			object service;
			return Services.services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
		}
	}

	public class Manager : MonoBehaviour
	{
		public int LastError { get; private set; }

		internal bool IsBound { get; private set; }

		protected virtual void Awake()
		{
		}

		protected virtual IEnumerator Start()
		{
			yield break;
		}

		public virtual IEnumerator BindServices()
		{
			yield break;
		}

		public IEnumerator BindService<T>(Action<T> serviceBound)
		{
			T service = Services.GetService<T>();
			while (service == null)
			{
				yield return null;
				service = Services.GetService<T>();
			}
			if (serviceBound != null)
			{
				serviceBound(service);
			}
		}

		public void SetLastError(int error, string message)
		{
			this.LastError = error;
			if (error == 0)
			{
				Diagnostics.Log("[{0}] {1}", base.GetType().Name, message);
			}
			else
			{
				Diagnostics.LogError("[{0}] Error {1}: {2}", base.GetType().Name, error, message);
			}
		}

		internal IEnumerator Bind()
		{
			this.enabled = false;
			yield return this.BindServices();
			this.IsBound = true;
			this.enabled = true;
		}
	}

	public class Bootstrapper : MonoBehaviour
	{
		// The managers stay off until their services are bound (a bootstrapper may start binding late).
		protected virtual void Awake()
		{
			foreach (Manager manager in base.GetComponentsInChildren<Manager>(true))
			{
				manager.enabled = false;
			}
		}

		protected virtual IEnumerator Start()
		{
			Manager[] managers = base.GetComponentsInChildren<Manager>(true);
			Diagnostics.Log("[Bootstrapper] Binding the services of {0} managers...", managers.Length);
			for (int i = 0; i < managers.Length; i++)
			{
				managers[i].StartCoroutine(managers[i].Bind());
			}
			for (int i = 0; i < managers.Length; i++)
			{
				while (!managers[i].IsBound)
				{
					yield return null;
				}
			}
			Diagnostics.Log("[Bootstrapper] All services are bound.");
			for (int i = 0; i < managers.Length; i++)
			{
				Cyrotor.Unity.Runtime.RuntimeManager runtimeManager = managers[i] as Cyrotor.Unity.Runtime.RuntimeManager;
				if (runtimeManager != null)
				{
					runtimeManager.StartRuntime();
				}
			}
		}
	}

	public class Behaviour : MonoBehaviour
	{
		protected virtual IEnumerator Start()
		{
			yield break;
		}
	}

	public class Singleton : MonoBehaviour
	{
		public object Instance
		{
			get
			{
				MonoBehaviour[] behaviours = base.GetComponents<MonoBehaviour>();
				for (int i = 0; i < behaviours.Length; i++)
				{
					if (!(behaviours[i] is Singleton) && !Singleton.IsRequired(behaviours, behaviours[i].GetType()))
					{
						return behaviours[i];
					}
				}
				return null;
			}
		}

		// A behaviour that another one on the GameObject requires ([RequireComponent]) is a helper, not the singleton.
		private static bool IsRequired(MonoBehaviour[] behaviours, Type type)
		{
			foreach (MonoBehaviour behaviour in behaviours)
			{
				for (Type t = behaviour.GetType(); t != null; t = t.BaseType)
				{
					foreach (CustomAttributeData data in t.GetCustomAttributesData())
					{
						if (data.AttributeType == typeof(RequireComponentAttribute) && (Type)data.ConstructorArguments[0].Value == type)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		private void Awake()
		{
			this.Register();
		}

		private void OnDestroy()
		{
			this.Unregister();
		}

		protected virtual void Register()
		{
			SingletonManager.RegisterInstance(this.Instance as Component, null);
		}

		protected virtual void Unregister()
		{
			SingletonManager.UnregisterInstance(this.Instance as Component);
		}
	}

	public delegate void InputModeSelectedEventHandler();
}
