using System;
using System.Collections;
using System.Reflection;
using Cyrotor;
using UnityEngine;

public class DungeonsApplication : Cyrotor.Unity.Framework.Application
{
	private static DungeonsApplication.CommandLine commandLineArguments;

	private static string hash;

	private static int freeMemoryCount;

	private static int realtimeDeltaFrame = -1;

	private static float realtimeDeltaTimestamp;

	private static float realtimeDelta;

	public delegate void UserStorageDataLoadedHandler();

	// Raised once the user's storage has been loaded asynchronously: on the console once the signed-in user's profile is loaded; on a PC the user's files are read when needed, so it is never raised.
	public static event DungeonsApplication.UserStorageDataLoadedHandler OnUserStorageDataLoaded;

	public static BuildEnvironment Environment
	{
		get
		{
			return BuildEnvironment.PUBLIC;
		}
	}

	public static bool IsWindows10
	{
		get
		{
			OperatingSystem operatingSystem = System.Environment.OSVersion;
			return operatingSystem.Platform == PlatformID.Win32NT && operatingSystem.Version.Major >= 10;
		}
	}

	// The hash of the shipped data folders, taken by the build the way HashManager takes it and fixed in the program (Assembly-CSharp.csproj).
	public static string Hash
	{
		get
		{
			if (DungeonsApplication.hash == null)
			{
				foreach (AssemblyMetadataAttribute metadata in typeof(DungeonsApplication).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
				{
					if (metadata.Key == "DataHash")
					{
						DungeonsApplication.hash = metadata.Value;
					}
				}
			}
			return DungeonsApplication.hash;
		}
	}

	public static DungeonsApplication.CommandLine CommandLineArguments
	{
		get
		{
			if (DungeonsApplication.commandLineArguments == null)
			{
				DungeonsApplication.commandLineArguments = new DungeonsApplication.CommandLine(System.Environment.GetCommandLineArgs());
			}
			return DungeonsApplication.commandLineArguments;
		}
	}

	public static bool IsFreeingMemory
	{
		get
		{
			return DungeonsApplication.freeMemoryCount > 0;
		}
	}

	// The real time elapsed during a frame, paused game or not.
	public static float GetRealtimeDelta()
	{
		int frame = Time.frameCount;
		if (frame != DungeonsApplication.realtimeDeltaFrame)
		{
			float timestamp = Time.realtimeSinceStartup;
			if (DungeonsApplication.realtimeDeltaFrame >= 0)
			{
				DungeonsApplication.realtimeDelta = (timestamp - DungeonsApplication.realtimeDeltaTimestamp) / (frame - DungeonsApplication.realtimeDeltaFrame);
			}
			DungeonsApplication.realtimeDeltaFrame = frame;
			DungeonsApplication.realtimeDeltaTimestamp = timestamp;
		}
		return DungeonsApplication.realtimeDelta;
	}

	public static IEnumerator FreeMemory()
	{
		DungeonsApplication.freeMemoryCount++;
		try
		{
			// Let the objects destroyed this frame go first.
			yield return null;
			Diagnostics.Log("Freeing memory...");
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
		finally
		{
			DungeonsApplication.freeMemoryCount--;
		}
	}

	// The console tells when the signed-in user's profile is loaded.
	private IEnumerator Start()
	{
		while (Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Platform.IPlatformService>() == null)
		{
			yield return null;
		}
		Cyrotor.Unity.XboxOne.IXboxUserService userService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Platform.IPlatformService>() as Cyrotor.Unity.XboxOne.IXboxUserService;
		if (userService != null)
		{
			userService.OnXboxUserProfileLoaded += (sender, e) =>
			{
				if (DungeonsApplication.OnUserStorageDataLoaded != null)
				{
					DungeonsApplication.OnUserStorageDataLoaded();
				}
			};
		}
	}

	public class CommandLine
	{
		public CommandLine(string[] arguments)
		{
			// Steam starts the game with "+connect_lobby <lobby id>" when the player accepts an invitation.
			for (int index = 0; index + 1 < arguments.Length; index++)
			{
				ulong lobbyID;
				if (arguments[index] == "+connect_lobby" && ulong.TryParse(arguments[index + 1], out lobbyID))
				{
					this.ConnectLobby = lobbyID;
				}
			}
		}

		public ulong ConnectLobby { get; set; }
	}
}
