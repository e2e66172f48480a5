// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour), coroutines and script attributes.
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 660, 661
namespace UnityEngine
{
	public class Object
	{
		[NonSerialized]
		internal string objectName = string.Empty;
		[NonSerialized]
		internal bool destroyed;

		public Object()
		{
			PlayerLoop.objects.Add(this);
		}

		public string name
		{
			get
			{
				Component component = this as Component;
				return component != null && component.go != null ? component.go.objectName : this.objectName;
			}
			set
			{
				Component component = this as Component;
				if (component != null && component.go != null)
				{
					component.go.objectName = value;
				}
				else
				{
					this.objectName = value;
				}
			}
		}

		public static void Destroy(Object obj)
		{
			PlayerLoop.DestroyLater(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			PlayerLoop.DestroyLater(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			PlayerLoop.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			PlayerLoop.DestroyNow(obj);
		}

		public static T[] FindObjectsOfType<T>()
		{
			return Array.ConvertAll(Object.FindObjectsOfType(typeof(T)), obj => (T)(object)obj);
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object obj in PlayerLoop.objects.ToArray())
			{
				GameObject owner = obj is Component ? ((Component)obj).go : obj as GameObject;
				if (type.IsInstanceOfType(obj) && owner != null && PlayerLoop.Running(owner))
				{
					found.Add(obj);
				}
			}
			return found.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			Transform source = original is GameObject ? ((GameObject)original).transform : (original is Component ? ((Component)original).transform : null);
			return source == null ? original.Duplicate() : PlayerLoop.Clone(original, source.position, source.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return original is GameObject || original is Component ? PlayerLoop.Clone(original, position, rotation) : original.Duplicate();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Object.Instantiate((Object)original);
		}

		internal Object Duplicate()
		{
			Object copy = (Object)this.MemberwiseClone();
			copy.objectName = this.objectName + "(Clone)";
			PlayerLoop.objects.Add(copy);
			return copy;
		}

		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			if ((object)x == null)
			{
				return (object)y == null || y.destroyed;
			}
			if ((object)y == null)
			{
				return x.destroyed;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}
	}

	public class GameObject : Object
	{
		[NonSerialized]
		internal readonly List<Component> components = new List<Component>();
		[NonSerialized]
		internal bool dormant;
		[NonSerialized]
		internal bool active = true;
		private Transform tfm;

		public GameObject(string name)
		{
			this.objectName = name;
			this.tfm = (Transform)this.Attach(typeof(Transform));
		}

		public Transform transform { get { return this.tfm; } }
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return this.active; } }
		public bool activeInHierarchy { get { return this.active && (this.tfm.parent == null || this.tfm.parent.go.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (this.active != value)
			{
				this.active = value;
				PlayerLoop.Refresh(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		public T GetComponent<T>()
		{
			foreach (Component component in this.components)
			{
				if (component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			this.Collect(typeof(T), includeInactive, found);
			return found.ToArray();
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (PlayerLoop.Running(this))
			{
				foreach (Component component in this.components.ToArray())
				{
					if (component is MonoBehaviour && !component.destroyed)
					{
						received |= PlayerLoop.Deliver((MonoBehaviour)component, methodName, value);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal Component AddComponent(Type type)
		{
			foreach (RequireComponentAttribute required in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
			{
				if (this.Find(required.type) == null)
				{
					this.AddComponent(required.type);
				}
			}
			Component component = this.Attach(type);
			if (component is MonoBehaviour)
			{
				PlayerLoop.Sync((MonoBehaviour)component);
			}
			return component;
		}

		internal Component Attach(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.go = this;
			this.components.Add(component);
			return component;
		}

		internal Component Find(Type type)
		{
			foreach (Component component in this.components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		internal void Collect<T>(Type type, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !this.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in this.components)
			{
				if (type.IsInstanceOfType(component))
				{
					found.Add((T)(object)component);
				}
			}
			foreach (Transform child in this.tfm.children)
			{
				child.go.Collect(type, includeInactive, found);
			}
		}
	}

	public class Component : Object
	{
		[NonSerialized]
		internal GameObject go;

		public Transform transform { get { return this.go.transform; } }
		public GameObject gameObject { get { return this.go; } }

		public bool CompareTag(string tag)
		{
			return tag == "Untagged";
		}

		public T GetComponent<T>()
		{
			return this.go.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			foreach (Component component in this.go.components)
			{
				for (Type t = component.GetType(); t != null; t = t.BaseType)
				{
					if (t.Name == type || t.FullName == type)
					{
						return component;
					}
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = this.go.GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = this.transform; t != null; t = t.parent)
			{
				if (t.go.activeInHierarchy && t.go.Find(typeof(T)) != null)
				{
					return (T)(object)t.go.Find(typeof(T));
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component component in this.go.components)
			{
				if (component is T)
				{
					found.Add((T)(object)component);
				}
			}
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.go.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return this.go.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			this.go.Collect(t, includeInactive, found);
			return found.ToArray();
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			this.go.SendMessage(methodName, value, options);
		}

		public void SendMessage(string methodName, object value)
		{
			this.go.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			this.go.SendMessage(methodName, null, options);
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				this.isEnabled = value;
				if (this is MonoBehaviour && this.go != null)
				{
					PlayerLoop.Sync((MonoBehaviour)this);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized]
		internal bool awoken;
		[NonSerialized]
		internal bool on;
		[NonSerialized]
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return PlayerLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return PlayerLoop.StartCoroutine(this, PlayerLoop.Call(this, methodName, null, true) as IEnumerator, methodName);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return PlayerLoop.StartCoroutine(this, PlayerLoop.Call(this, methodName, value, true) as IEnumerator, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			PlayerLoop.coroutines.RemoveAll(c => c.owner == this && c.method == methodName);
		}

		public void Invoke(string methodName, float time)
		{
			PlayerLoop.invocations.Add(new PlayerLoop.Invocation(this, methodName, Time.time + time, -1f));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			PlayerLoop.invocations.Add(new PlayerLoop.Invocation(this, methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke(string methodName)
		{
			PlayerLoop.invocations.RemoveAll(i => i.owner == this && i.method == methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return PlayerLoop.invocations.Exists(i => i.owner == this && i.method == methodName);
		}
	}

	public class ScriptableObject : Object
	{
	}

	public class YieldInstruction
	{
	}

	public class Coroutine : YieldInstruction
	{
		internal Coroutine()
		{
		}

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal Coroutine waitFor;
		internal float wakeAt;
		internal int frame;
		internal bool endOfFrame;
	}

	public class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public class AddComponentMenuAttribute : Attribute
	{
		public AddComponentMenuAttribute(string menuName)
		{
		}
	}

	public class ContextMenuAttribute : Attribute
	{
		public ContextMenuAttribute(string itemName)
		{
		}
	}

	public class ExecuteInEditModeAttribute : Attribute
	{
	}

	public class HideInInspectorAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponentAttribute : Attribute
	{
		internal Type type;

		public RequireComponentAttribute(Type requiredComponent)
		{
			this.type = requiredComponent;
		}
	}

	public class SerializeFieldAttribute : Attribute
	{
	}
}

namespace UnityEngine.Serialization
{
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName)
		{
		}
	}
}
