using System;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Platform;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssemblyCSharp.Tests
{
	public class InputManagerTests
	{
		[Fact]
		public void RegistryBindingIsDownInTheFrameAllItsKeysAreHeldAndNotAfter()
		{
			string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Environment.SetEnvironmentVariable("DUNGEONS_USER_DIR", directory);
			Cyrotor.Unity.Framework.Application.LoadRegistry();
			Cyrotor.Unity.Framework.Application.Registry.SetValue("Settings/Controls/Keyboard/Default/Pause", "LeftControl+S F9");
			GameObject scene = new GameObject("Scene");
			GameObject managers = new GameObject("Managers");
			managers.transform.parent = scene.transform;
			managers.AddComponent<GameEventManager>();
			managers.AddComponent<NoSteamManager>();
			managers.AddComponent<InputManager>();
			managers.AddComponent<Bootstrapper>();
			GameObject unbound = new GameObject("Unbound");
			unbound.transform.parent = scene.transform;
			unbound.SetActive(false);
			Services.AddService<IGameCameraService>(unbound.AddComponent<GameCameraManager>());
			Services.AddService<IGameControlService>(unbound.AddComponent<GameControlManager>());
			for (int frame = 0; frame < 10; frame++)
			{
				PlayerLoop.Frame();
			}
			IInputService input = Services.GetService<IInputService>();

			PlayerLoop.SetKey(KeyCode.LeftControl, true);
			PlayerLoop.Frame();
			Assert.False(input.GetControlDown(Control.Pause));
			PlayerLoop.SetKey(KeyCode.S, true);
			PlayerLoop.Frame();
			Assert.True(input.GetControlDown(Control.Pause));
			PlayerLoop.Frame();
			Assert.False(input.GetControlDown(Control.Pause));
			PlayerLoop.SetKey(KeyCode.F9, true);
			PlayerLoop.Frame();
			Assert.True(input.GetControlDown(Control.Pause));

			foreach (KeyCode key in new[] { KeyCode.LeftControl, KeyCode.S, KeyCode.F9 })
			{
				PlayerLoop.SetKey(key, false);
			}
			UnityEngine.Object.DestroyImmediate(scene);
			PlayerLoop.Frame();
			Services.AddService<IGameCameraService>(null);
			Services.AddService<IGameControlService>(null);
			Services.AddService<IGameEventService>(null);
			Services.AddService<IPlatformService>(null);
			Services.AddService<IInputService>(null);
			Environment.SetEnvironmentVariable("DUNGEONS_USER_DIR", null);
			Directory.Delete(directory, true);
		}
	}
}
