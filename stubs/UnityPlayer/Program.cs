// The host's part (a stand-in for the Unity player): it builds the first scene, runs frames of 1/30 s and carries out typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace UnityPlayer
{
	public static class Program
	{
		// What an Xbox One pad on Windows reports to Unity.
		private const string PadName = "Controller (Xbox One For Windows)";

		public static int Main(string[] args)
		{
			if (Array.IndexOf(args, "--xbox-one") >= 0)
			{
				// The console's pad is connected.
				PlayerLoop.PlugPad(Program.PadName);
			}
			Scene.Build(args);
			string line;
			while ((line = Console.ReadLine()) != null && Program.Execute(line))
			{
			}
			PlayerLoop.Quit();
			return 0;
		}

		// Carries out one typed command; false once the player has quit.
		public static bool Execute(string line)
		{
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return true;
			}
			Console.WriteLine("> " + line.Trim());
			switch (words[0])
			{
			case "frames":
				for (int i = int.Parse(words[1]); i > 0; i--)
				{
					if (!PlayerLoop.Frame())
					{
						return false;
					}
				}
				return true;
			case "key":
			case "hold":
			case "release":
				KeyCode key;
				if (!Enum.TryParse(words[1], true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
				{
					Console.WriteLine("No key is named " + words[1] + ".");
					return true;
				}
				if (key >= KeyCode.JoystickButton0 && !PlayerLoop.PadPlugged)
				{
					Console.WriteLine("No pad is plugged in.");
					return true;
				}
				PlayerLoop.SetKey(key, words[0] != "release");
				bool running = PlayerLoop.Frame();
				if (words[0] == "key")
				{
					// The key is let go in a frame of its own, so that the same key typed next is pressed anew.
					PlayerLoop.SetKey(key, false);
					running = running && PlayerLoop.Frame();
				}
				return running;
			case "pad":
				if (words.Length < 2 || (words[1] != "plug" && words[1] != "unplug"))
				{
					Console.WriteLine("pad plug or pad unplug.");
					return true;
				}
				PlayerLoop.PlugPad(words[1] == "plug" ? Program.PadName : null);
				return PlayerLoop.Frame();
			case "axis":
				float value;
				if (words.Length < 3 || !PlayerLoop.IsPadAxis(words[1]) || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					Console.WriteLine("No pad axis is named " + (words.Length > 1 ? words[1] : string.Empty) + ", or no value from -1 to 1 is given.");
					return true;
				}
				if (!PlayerLoop.PadPlugged)
				{
					Console.WriteLine("No pad is plugged in.");
					return true;
				}
				PlayerLoop.SetAxis(words[1], Mathf.Clamp(value, -1f, 1f));
				return PlayerLoop.Frame();
			case "user":
			case "suspend":
			case "resume":
				Cyrotor.Unity.XboxOne.XboxOneManager[] consoles = UnityEngine.Object.FindObjectsOfType<Cyrotor.Unity.XboxOne.XboxOneManager>();
				if (consoles.Length == 0 || (words[0] == "user" && words.Length < 2))
				{
					Console.WriteLine(consoles.Length == 0 ? "The player was not started as the Xbox One (--xbox-one)." : "user NAME.");
					return true;
				}
				if (words[0] == "user")
				{
					Users.UsersManager.SignInOnPad(words[1]);
				}
				else if (words[0] == "suspend")
				{
					consoles[0].Suspend();
				}
				else
				{
					consoles[0].Resume();
				}
				return PlayerLoop.Frame();
			case "move":
				PlayerLoop.MoveMouse(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
				return PlayerLoop.Frame();
			case "wheel":
				PlayerLoop.SetAxis("MouseWheel", float.Parse(words[1], CultureInfo.InvariantCulture));
				bool turned = PlayerLoop.Frame();
				PlayerLoop.SetAxis("MouseWheel", 0f);
				return turned;
			case "click":
				GameObject target = Program.Find(words[1]);
				if (target != null)
				{
					target.SendMessage(words[2], target, SendMessageOptions.RequireReceiver);
				}
				return true;
			case "point":
				GameObject pointed = words.Length > 3 ? Program.FindNear(words[1], float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)) : Program.Find(words[1]);
				if (pointed != null)
				{
					Collider collider = pointed.GetComponent<Collider>();
					PlayerLoop.PointAt(collider != null ? collider : pointed.AddComponent<BoxCollider>());
					AgeManager.PointAt(null);
				}
				return true;
			case "mouse":
				PlayerLoop.SetMouseButton(int.Parse(words[1]), true);
				bool pressed = PlayerLoop.Frame();
				PlayerLoop.SetMouseButton(int.Parse(words[1]), false);
				return pressed && PlayerLoop.Frame();
			case "press":
				string[] path = words[1].Split(new char[] { '/' }, 2);
				GameObject owner = Program.Find(path[0]);
				Transform part = owner == null ? null : (path.Length == 1 ? owner.transform : owner.transform.FindChild(path[1]));
				AgeControl control = part != null ? part.GetComponent<AgeControl>() : null;
				if (control == null)
				{
					Console.WriteLine("No GUI control is at " + words[1] + ".");
					return true;
				}
				AgeManager.PointAt(control.AgeTransform);
				PlayerLoop.SetMouseButton(0, true);
				if (words.Length > 2)
				{
					((AgeControlSlider)control).MouseDrag(new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), 0f));
				}
				else
				{
					control.MouseUp(default(AgeMouseEventData));
				}
				bool clicked = PlayerLoop.Frame();
				PlayerLoop.SetMouseButton(0, false);
				return clicked && PlayerLoop.Frame();
			case "hover":
				GameObject rested = Program.Find(words[1]);
				AgeControl restedControl = rested != null ? rested.GetComponent<AgeControl>() : null;
				AgeTransform element = restedControl != null ? restedControl.AgeTransform : (rested != null ? rested.GetComponent<AgeTransform>() : null);
				if (element == null)
				{
					Console.WriteLine("No GUI element is at " + words[1] + ".");
					return true;
				}
				AgeManager.PointAt(element);
				return PlayerLoop.Frame();
			case "dump":
				GameObject dumped = Program.Find(words[1]);
				if (dumped != null)
				{
					Program.Dump(dumped.transform, string.Empty);
				}
				return true;
			case "quit":
				return false;
			default:
				Console.WriteLine("Unknown command: " + words[0]);
				return true;
			}
		}

		private static GameObject Find(string name)
		{
			GameObject found = null;
			HashSet<UnityEngine.Object> running = new HashSet<UnityEngine.Object>(UnityEngine.Object.FindObjectsOfType(typeof(GameObject)));
			foreach (UnityEngine.Object candidate in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
			{
				GameObject go = (GameObject)candidate;
				if (go.name == name && (found == null || (go.activeInHierarchy && !found.activeInHierarchy) || (running.Contains(go) && !running.Contains(found))))
				{
					found = go;
				}
			}
			if (found == null && name.IndexOf('/') > 0)
			{
				GameObject owner = Program.Find(name.Substring(0, name.IndexOf('/')));
				Transform part = owner == null ? null : owner.transform.FindChild(name.Substring(name.IndexOf('/') + 1));
				return part == null ? null : part.gameObject;
			}
			if (found == null)
			{
				Console.WriteLine("No object is named " + name + ".");
			}
			return found;
		}

		// Of the running objects named so (rooms, doors and slots share names), the one nearest the floor point (x, z).
		private static GameObject FindNear(string name, float x, float z)
		{
			GameObject found = null;
			float best = float.PositiveInfinity;
			foreach (UnityEngine.Object candidate in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
			{
				GameObject go = (GameObject)candidate;
				float distance = new Vector2(go.transform.position.x - x, go.transform.position.z - z).magnitude;
				if (go.name == name && distance < best)
				{
					found = go;
					best = distance;
				}
			}
			if (found == null)
			{
				Console.WriteLine("No running object is named " + name + ".");
			}
			return found;
		}

		private static void Dump(Transform transform, string indent)
		{
			List<string> components = new List<string>();
			foreach (Component component in transform.GetComponents<Component>())
			{
				if (!(component is Transform))
				{
					components.Add(component.GetType().Name);
				}
			}
			StringBuilder text = new StringBuilder(indent + transform.name + (transform.gameObject.activeSelf ? string.Empty : " (inactive)") + " [" + string.Join(", ", components) + "]");
			AgePrimitiveLabel label = transform.GetComponent<AgePrimitiveLabel>();
			if (label != null)
			{
				text.Append(" text: \"" + label.Text + "\"");
			}
			AgeControlToggle toggle = transform.GetComponent<AgeControlToggle>();
			if (toggle != null)
			{
				text.Append(" state: " + toggle.State);
			}
			if (transform.GetComponent<Collider>() != null)
			{
				text.Append(" at " + transform.position);
			}
			Console.WriteLine(text);
			foreach (Transform child in transform)
			{
				Program.Dump(child, indent + "  ");
			}
		}
	}
}
