// Stand-in for the Unity engine: the player loop (frames, messages, coroutines, invokes, destroy, cloning, scene objects), Time and Application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	public static class PlayerLoop
	{
		internal const float FrameTime = 1f / 30f;
		internal static readonly List<Object> objects = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invocations = new List<Invocation>();
		internal static bool quitRequested;
		private static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		private static readonly List<GameObject> loading = new List<GameObject>();
		private static readonly Dictionary<ValueTuple<Type, string>, MethodInfo[]> methods = new Dictionary<ValueTuple<Type, string>, MethodInfo[]>();
		private static readonly Assembly engine = typeof(Object).Assembly;
		private static bool quit;
		private static HashSet<ValueTuple<Collider, Collider>> contacts = new HashSet<ValueTuple<Collider, Collider>>();

		public static bool Frame()
		{
			if (PlayerLoop.quitRequested)
			{
				PlayerLoop.Quit();
			}
			if (PlayerLoop.quit)
			{
				return false;
			}
			Time.frame++;
			Time.delta = PlayerLoop.FrameTime * Time.timeScale;
			Time.now += Time.delta;
			Input.NextFrame();
			while (PlayerLoop.loading.Count > 0)
			{
				GameObject root = PlayerLoop.loading[0];
				PlayerLoop.loading.RemoveAt(0);
				root.dormant = false;
				PlayerLoop.Refresh(root);
			}
			PlayerLoop.Send("Start", m => !m.started);
			PlayerLoop.Triggers();
			PlayerLoop.Send("Update", m => m.started);
			foreach (Invocation invocation in PlayerLoop.invocations.ToArray())
			{
				if (invocation.at <= Time.now && PlayerLoop.invocations.Contains(invocation))
				{
					if (invocation.repeat < 0f)
					{
						PlayerLoop.invocations.Remove(invocation);
					}
					invocation.at += invocation.repeat;
					PlayerLoop.Call(invocation.owner, invocation.method, null, false);
				}
			}
			PlayerLoop.Resume(false);
			PlayerLoop.Send("LateUpdate", m => m.started);
			PlayerLoop.Resume(true);
			List<Object> due = new List<Object>();
			PlayerLoop.doomed.RemoveAll(pair => pair.Value <= Time.now && PlayerLoop.Add(due, pair.Key));
			foreach (Object obj in due)
			{
				PlayerLoop.DestroyNow(obj);
			}
			if (PlayerLoop.quitRequested)
			{
				PlayerLoop.Quit();
			}
			return !PlayerLoop.quit;
		}

		public static void Quit()
		{
			if (PlayerLoop.quit)
			{
				return;
			}
			PlayerLoop.Send("OnApplicationQuit", m => true);
			PlayerLoop.quit = true;
			// The scene unloads as a whole: every behaviour is disabled, then every one destroyed, so none outlives the singletons it reaches.
			List<Object> parts = new List<Object>();
			foreach (Object obj in PlayerLoop.objects.ToArray())
			{
				GameObject go = obj as GameObject;
				if (go != null && go.transform.parent == null)
				{
					PlayerLoop.Gather(go, parts);
				}
			}
			PlayerLoop.Teardown(parts);
		}

		public static void SetKey(KeyCode key, bool down)
		{
			Input.Set(key, down);
		}

		public static void SetMouseButton(int button, bool down)
		{
			Input.Set(KeyCode.Mouse0 + button, down);
		}

		public static void MoveMouse(float dx, float dy)
		{
			Input.MoveMouse(dx, dy);
		}

		public static void SetAxis(string axisName, float value)
		{
			Input.wantedAxes[axisName] = value;
		}

		// The project's input settings: the virtual button read from a key (a pad's button).
		public static void AddButton(string buttonName, KeyCode key)
		{
			Input.buttons[buttonName] = key;
		}

		// The project's input settings: the virtual axis read from the pad's axis, inverted or not.
		public static void AddPadAxis(string axisName, string padAxis, bool invert)
		{
			Input.padAxes[axisName] = new KeyValuePair<string, float>(padAxis, invert ? -1f : 1f);
		}

		public static bool IsPadAxis(string padAxis)
		{
			foreach (KeyValuePair<string, float> axis in Input.padAxes.Values)
			{
				if (axis.Key == padAxis)
				{
					return true;
				}
			}
			return false;
		}

		// The pad plugged in under the name it reports, or unplugged (null).
		public static void PlugPad(string name)
		{
			Input.Plug(name);
		}

		public static bool PadPlugged
		{
			get { return Input.pad != null; }
		}

		public static void PointAt(Collider collider)
		{
			Physics.pointed = collider;
		}

		public static T Make<T>(string name, bool prefab) where T : Component
		{
			return (T)PlayerLoop.Make(typeof(T), name, prefab);
		}

		internal static Component Make(Type type, string name, bool prefab)
		{
			GameObject go = new GameObject(name);
			go.dormant = true;
			Component component = go.AddComponent(type);
			PlayerLoop.Wire(component, new List<Type> { type });
			if (!prefab)
			{
				PlayerLoop.loading.Add(go);
			}
			return component;
		}

		internal static bool Running(GameObject go)
		{
			for (Transform t = go.transform; (object)t != null; t = t.parent)
			{
				if (!t.go.active || t.go.dormant || t.go.destroyed)
				{
					return false;
				}
			}
			return true;
		}

		internal static void Refresh(GameObject go)
		{
			foreach (Component component in go.components.ToArray())
			{
				if (component is MonoBehaviour)
				{
					PlayerLoop.Sync((MonoBehaviour)component);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				PlayerLoop.Refresh(child.go);
			}
		}

		internal static void Sync(MonoBehaviour m)
		{
			if (m.destroyed)
			{
				return;
			}
			if (!m.awoken && PlayerLoop.Running(m.go))
			{
				m.awoken = true;
				PlayerLoop.Call(m, "Awake", null, false);
			}
			bool running = PlayerLoop.Running(m.go);
			bool on = running && m.enabled && !m.destroyed;
			if (on && !m.on)
			{
				m.on = true;
				PlayerLoop.Call(m, "OnEnable", null, false);
			}
			else if (!on && m.on)
			{
				m.on = false;
				PlayerLoop.Call(m, "OnDisable", null, false);
			}
			if (!running)
			{
				PlayerLoop.coroutines.RemoveAll(c => c.owner == m);
			}
		}

		internal static object Call(MonoBehaviour m, string name, object value, bool withValue)
		{
			MethodInfo method = PlayerLoop.Lookup(m.GetType(), name, value, withValue);
			if (method == null)
			{
				return null;
			}
			try
			{
				object result = method.Invoke(m, method.GetParameters().Length == 0 ? null : new object[] { value });
				if (name == "Start" && result is IEnumerator)
				{
					PlayerLoop.StartCoroutine(m, (IEnumerator)result, null);
				}
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
				return null;
			}
		}

		internal static bool Deliver(MonoBehaviour m, string name, object value)
		{
			if (PlayerLoop.Lookup(m.GetType(), name, value, true) == null)
			{
				return false;
			}
			PlayerLoop.Call(m, name, value, true);
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null)
			{
				return null;
			}
			if (!PlayerLoop.Running(owner.go))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine();
			coroutine.owner = owner;
			coroutine.routine = routine;
			coroutine.method = method;
			PlayerLoop.coroutines.Add(coroutine);
			PlayerLoop.Step(coroutine);
			return coroutine;
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			if ((object)obj != null)
			{
				PlayerLoop.doomed.Add(new KeyValuePair<Object, float>(obj, Time.now + delay));
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed || obj is Transform)
			{
				return;
			}
			List<Object> parts = new List<Object>();
			GameObject go = obj as GameObject;
			if (go != null)
			{
				PlayerLoop.Gather(go, parts);
				go.transform.Attach(null);
			}
			else
			{
				parts.Add(obj);
				if (obj is Component)
				{
					((Component)obj).go.components.Remove((Component)obj);
				}
			}
			PlayerLoop.Teardown(parts);
		}

		private static void Teardown(List<Object> parts)
		{
			foreach (Object part in parts)
			{
				MonoBehaviour m = part as MonoBehaviour;
				if (m != null && m.on)
				{
					m.on = false;
					PlayerLoop.Call(m, "OnDisable", null, false);
				}
			}
			foreach (Object part in parts)
			{
				MonoBehaviour m = part as MonoBehaviour;
				if (m != null && m.awoken && !m.destroyed)
				{
					PlayerLoop.Call(m, "OnDestroy", null, false);
				}
			}
			foreach (Object part in parts)
			{
				part.destroyed = true;
			}
			PlayerLoop.objects.RemoveAll(o => o.destroyed);
			PlayerLoop.coroutines.RemoveAll(c => c.owner.destroyed);
			PlayerLoop.invocations.RemoveAll(i => i.owner.destroyed);
		}

		internal static Object Clone(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original is GameObject ? (GameObject)original : ((Component)original).go;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = PlayerLoop.Copy(source, null, map);
			root.objectName = source.objectName + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
				{
					for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
					{
						foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (PlayerLoop.Serialized(field, true))
							{
								field.SetValue(pair.Value, PlayerLoop.CopyValue(field.GetValue(pair.Key), map, 0));
							}
						}
					}
				}
			}
			root.transform.localPosition = position;
			root.transform.localRotation = rotation;
			root.dormant = false;
			PlayerLoop.Refresh(root);
			return map[original];
		}

		private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.objectName);
			copy.dormant = (object)parent == null;
			copy.active = source.active;
			copy.layer = source.layer;
			copy.transform.Attach(parent);
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component component in source.components)
			{
				if (!(component is Transform))
				{
					map[component] = copy.Attach(component.GetType());
				}
			}
			foreach (Transform child in source.transform.children)
			{
				PlayerLoop.Copy(child.go, copy.transform, map);
			}
			return copy;
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			Object obj = value as Object;
			if (value == null || (object)obj != null)
			{
				Object copy;
				return (object)obj != null && map.TryGetValue(obj, out copy) ? copy : value;
			}
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array array = (Array)value;
				Array result = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					result.SetValue(PlayerLoop.CopyValue(array.GetValue(i), map, depth), i);
				}
				return result;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList result = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					result.Add(PlayerLoop.CopyValue(item, map, depth));
				}
				return result;
			}
			if (type.IsPrimitive || type.IsEnum || value is string || type.Assembly == PlayerLoop.engine || depth > 7)
			{
				return value;
			}
			object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (PlayerLoop.Serialized(field, false))
					{
						field.SetValue(clone, PlayerLoop.CopyValue(field.GetValue(value), map, depth + 1));
					}
				}
			}
			return clone;
		}

		private static bool Serialized(FieldInfo field, bool engineFields)
		{
			if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || field.IsInitOnly || field.IsLiteral)
			{
				return false;
			}
			if (field.DeclaringType.Assembly == PlayerLoop.engine)
			{
				return engineFields;
			}
			return (field.IsPublic || field.IsDefined(typeof(SerializeFieldAttribute), true)) && PlayerLoop.Serializable(field.FieldType);
		}

		private static bool Serializable(Type type)
		{
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && PlayerLoop.Serializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return PlayerLoop.Serializable(type.GetGenericArguments()[0]);
			}
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || (type.IsValueType && type.Assembly == PlayerLoop.engine)
				|| (!type.IsGenericType && !type.IsAbstract && type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false));
		}

		private static void Wire(Component component, List<Type> path)
		{
			for (Type t = component.GetType(); t.Assembly != PlayerLoop.engine; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type type = field.FieldType;
					bool part = typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
					if (PlayerLoop.Serialized(field, false) && field.GetValue(component) == null && (type.IsArray || type.IsGenericType || type == typeof(string)))
					{
						field.SetValue(component, type == typeof(string) ? string.Empty : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
						continue;
					}
					if (!PlayerLoop.Serialized(field, false) || field.GetValue(component) != null || (type != typeof(GameObject) && !part))
					{
						continue;
					}
					GameObject child = new GameObject(field.Name);
					child.transform.Attach(component.transform);
					if (!part)
					{
						field.SetValue(component, child);
						continue;
					}
					Component value = type == typeof(Transform) ? child.transform : child.AddComponent(type);
					field.SetValue(component, value);
					if (value.GetType().Assembly != PlayerLoop.engine && !path.Contains(type))
					{
						path.Add(type);
						PlayerLoop.Wire(value, path);
						path.RemoveAt(path.Count - 1);
					}
				}
			}
		}

		// The physics step's trigger messages: a collider on a GameObject carrying a Rigidbody meets each other collider its bounds overlap.
		private static void Triggers()
		{
			List<Collider> colliders = new List<Collider>();
			foreach (Object obj in PlayerLoop.objects)
			{
				Collider collider = obj as Collider;
				if (collider != null && collider.enabled && !collider.destroyed && PlayerLoop.Running(collider.gameObject))
				{
					colliders.Add(collider);
				}
			}
			HashSet<ValueTuple<Collider, Collider>> touching = new HashSet<ValueTuple<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++)
			{
				if (colliders[i].GetComponent<Rigidbody>() == null)
				{
					continue;
				}
				Bounds a = colliders[i].bounds;
				for (int j = 0; j < colliders.Count; j++)
				{
					Bounds b = colliders[j].bounds;
					Vector3 gap = a.center - b.center;
					Vector3 reach = a.extents + b.extents;
					if (colliders[j].gameObject == colliders[i].gameObject || Mathf.Abs(gap.x) >= reach.x || Mathf.Abs(gap.y) >= reach.y || Mathf.Abs(gap.z) >= reach.z)
					{
						continue;
					}
					ValueTuple<Collider, Collider> pair = j < i && colliders[j].GetComponent<Rigidbody>() != null ? ValueTuple.Create(colliders[j], colliders[i]) : ValueTuple.Create(colliders[i], colliders[j]);
					if (touching.Add(pair) && !PlayerLoop.contacts.Contains(pair))
					{
						PlayerLoop.Touch(pair, "OnTriggerEnter");
					}
				}
			}
			foreach (ValueTuple<Collider, Collider> pair in PlayerLoop.contacts)
			{
				if (!touching.Contains(pair) && colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2))
				{
					PlayerLoop.Touch(pair, "OnTriggerExit");
				}
			}
			PlayerLoop.contacts = touching;
		}

		private static void Touch(ValueTuple<Collider, Collider> pair, string message)
		{
			foreach (Component component in pair.Item1.gameObject.components.ToArray())
			{
				if (component is MonoBehaviour && !component.destroyed)
				{
					PlayerLoop.Call((MonoBehaviour)component, message, pair.Item2, true);
				}
			}
			foreach (Component component in pair.Item2.gameObject.components.ToArray())
			{
				if (component is MonoBehaviour && !component.destroyed)
				{
					PlayerLoop.Call((MonoBehaviour)component, message, pair.Item1, true);
				}
			}
		}

		private static void Send(string message, Predicate<MonoBehaviour> when)
		{
			foreach (Object obj in PlayerLoop.objects.ToArray())
			{
				MonoBehaviour m = obj as MonoBehaviour;
				if (m != null && m.on && !m.destroyed && when(m))
				{
					m.started |= message == "Start";
					PlayerLoop.Call(m, message, null, false);
				}
			}
		}

		private static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in PlayerLoop.coroutines.ToArray())
			{
				if (c.endOfFrame != endOfFrame || !PlayerLoop.coroutines.Contains(c))
				{
					continue;
				}
				if (c.waitFor != null ? c.waitFor.done : (endOfFrame || (c.frame < Time.frame && c.wakeAt <= Time.now)))
				{
					PlayerLoop.Step(c);
				}
			}
		}

		private static void Step(Coroutine c)
		{
			c.waitFor = null;
			c.endOfFrame = false;
			c.wakeAt = 0f;
			c.frame = Time.frame;
			bool more = false;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
			if (!more)
			{
				c.done = true;
				PlayerLoop.coroutines.Remove(c);
				return;
			}
			object current = c.routine.Current;
			if (current is WaitForSeconds)
			{
				c.wakeAt = Time.now + ((WaitForSeconds)current).seconds;
			}
			c.endOfFrame = current is WaitForEndOfFrame;
			c.waitFor = current is IEnumerator ? PlayerLoop.StartCoroutine(c.owner, (IEnumerator)current, null) : current as Coroutine;
		}

		private static MethodInfo Lookup(Type type, string name, object value, bool withValue)
		{
			MethodInfo[] found;
			ValueTuple<Type, string> key = new ValueTuple<Type, string>(type, name);
			if (!PlayerLoop.methods.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t.Assembly != PlayerLoop.engine; t = t.BaseType)
				{
					foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1)
						{
							list.Add(method);
						}
					}
				}
				found = list.ToArray();
				PlayerLoop.methods[key] = found;
			}
			foreach (MethodInfo method in found)
			{
				if (value != null && method.GetParameters().Length == 1 && method.GetParameters()[0].ParameterType.IsInstanceOfType(value))
				{
					return method;
				}
			}
			foreach (MethodInfo method in found)
			{
				if (method.GetParameters().Length == 0)
				{
					return method;
				}
			}
			foreach (MethodInfo method in found)
			{
				if (withValue && value == null && !method.GetParameters()[0].ParameterType.IsValueType)
				{
					return method;
				}
			}
			return null;
		}

		private static void Gather(GameObject go, List<Object> parts)
		{
			parts.Add(go);
			parts.AddRange(go.components);
			foreach (Transform child in go.transform.children)
			{
				PlayerLoop.Gather(child.go, parts);
			}
		}

		private static bool Add(List<Object> list, Object obj)
		{
			list.Add(obj);
			return true;
		}

		internal class Invocation
		{
			internal MonoBehaviour owner;
			internal string method;
			internal float at;
			internal float repeat;

			internal Invocation(MonoBehaviour owner, string method, float at, float repeat)
			{
				this.owner = owner;
				this.method = method;
				this.at = at;
				this.repeat = repeat;
			}
		}
	}

	public class Time
	{
		internal static int frame;
		internal static float now;
		internal static float delta;
		private static float scale = 1f;

		public static float time { get { return Time.now; } }
		public static float deltaTime { get { return Time.delta; } }
		public static float realtimeSinceStartup { get { return Time.frame * PlayerLoop.FrameTime; } }
		public static float timeScale { get { return Time.scale; } set { Time.scale = value; } }
		public static int frameCount { get { return Time.frame; } }
	}

	public class Application
	{
		public static void Quit()
		{
			PlayerLoop.quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("Application.OpenURL: " + url);
		}
	}

	public class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Resources.Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (!Resources.loaded.TryGetValue(key, out asset) || asset == null)
			{
				string name = path.Substring(path.LastIndexOf('/') + 1);
				if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(GameObject))
				{
					GameObject go = new GameObject(name);
					go.dormant = true;
					asset = go;
				}
				else if (typeof(Component).IsAssignableFrom(systemTypeInstance))
				{
					asset = PlayerLoop.Make(systemTypeInstance, name, true);
				}
				else
				{
					asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
					asset.name = name;
				}
				Resources.loaded[key] = asset;
			}
			return asset;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Resources.Load(path, typeof(T));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			return new Object[0];
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return PlayerLoop.objects.FindAll(obj => type.IsInstanceOfType(obj) && !obj.destroyed).ToArray();
		}
	}
}
