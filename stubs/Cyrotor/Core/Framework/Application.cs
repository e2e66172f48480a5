// Replacement for the framework's Application: name, version, focus, user directory and the settings registry.
using System;
using System.IO;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	public class Application : MonoBehaviour
	{
		private static Registry registry;

		private static bool hasFocus = true;

		public static string Name
		{
			get
			{
				return "Dungeon of the Endless";
			}
		}

		public static VersionInfo Version { get; } = new VersionInfo(1, 1, 5, 19);

		public static bool HasFocus
		{
			get
			{
				return Application.hasFocus;
			}
		}

		public static ulong UserUniqueID
		{
			get
			{
				return 0UL;
			}
		}

		public static string UserDirectory
		{
			get
			{
				string directory = Environment.GetEnvironmentVariable("DUNGEONS_USER_DIR");
				if (string.IsNullOrEmpty(directory))
				{
					directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dungeons");
				}
				Directory.CreateDirectory(directory);
				return directory;
			}
		}

		public static string RegistryFilePath
		{
			get
			{
				return Path.Combine(Application.UserDirectory, "Registry.xml");
			}
		}

		public static Registry Registry
		{
			get
			{
				if (Application.registry == null)
				{
					Application.LoadRegistry();
				}
				return Application.registry;
			}
		}

		public static void LoadRegistry()
		{
			Registry loaded = new Registry();
			loaded.Import(Path.Combine(Databases.PublicDirectory, "Registry.xml"));
			loaded.Import(Application.RegistryFilePath);
			Application.registry = loaded;
		}

		private void OnApplicationFocus(bool focus)
		{
			Application.hasFocus = focus;
		}

		private void OnApplicationQuit()
		{
			if (Application.registry != null)
			{
				Application.registry.Export(Application.RegistryFilePath);
			}
		}
	}

	public class Version
	{
		public int Serial { get; set; }
	}

	public class VersionInfo : Version
	{
		public VersionInfo(int major, int minor, int revision, int serial)
		{
			this.Major = major;
			this.Minor = minor;
			this.Revision = revision;
			base.Serial = serial;
		}

		public int Major { get; private set; }

		public int Minor { get; private set; }

		public int Revision { get; private set; }

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Revision);
		}
	}
}
