// The host's part (a stand-in for the Unity player): the objects of the game's first scene, built in code.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

namespace UnityPlayer
{
	public static class Scene
	{
		private static readonly Type[] Managers =
		{
			typeof(global::SteamManager), typeof(global::SteamNetworkingManager), typeof(Cyrotor.Unity.Steam.SteamMatchMakingManager),
			typeof(GameEventManager), typeof(GameResolutionManager), typeof(GuiManager), typeof(GuiTooltipManager), typeof(CursorManager),
			typeof(AudioManager), typeof(AudioVolumeManager), typeof(GameCameraManager), typeof(CameraManager), typeof(RuntimeManager),
			typeof(SessionManager), typeof(Cyrotor.Unity.Networking.TimeSynchronizationManager), typeof(GameControlManager), typeof(InputManager),
			typeof(GameManager), typeof(ViewManager), typeof(LocalizationManager), typeof(SerializationManager), typeof(HashManager),
			typeof(RunTimeSpritePacker),
		};

		private static readonly Type[] Singletons =
		{
			typeof(AgeManager), typeof(GameNetworkManager), typeof(Dungeon), typeof(DungeonGenerator2), typeof(TemplateManager),
			typeof(SelectableManager), typeof(DLCController), typeof(PrivateGameConfigManager), typeof(ChatManager), typeof(StoryDialogManager),
			typeof(TutorialManager), typeof(Album), typeof(Lift), typeof(Ending), typeof(CameraDragSupport), typeof(GameObjectPoolManager),
			typeof(MainMenuCamera), typeof(ShipSelectionCamera), typeof(GoogleAnalyticsManager), typeof(UpdateManager), typeof(VFXOptimizerManager),
			typeof(AstarPath),
		};

		private static readonly Type[] PanelBases =
		{
			typeof(GuiPanel), typeof(GuiScreen), typeof(AutoCloseGuiPanel), typeof(PopupMenuPanel), typeof(PopupMenuPanelRoom),
			typeof(VisibilityToggleGuiPanel), typeof(TabBasePanel), typeof(ChatPanel), typeof(HeroPanel), typeof(HeroStatsBasePanel),
			typeof(HeroEquipementBasePanel),
		};

		// The Bootstrapper with the application, its managers and the views; the rest of the scene wakes up once the runtime starts.
		public static void Build()
		{
			Dictionary<Type, Component> scene = new Dictionary<Type, Component>();
			Transform bootstrapper = PlayerLoop.Make<Bootstrapper>("Bootstrapper", false).transform;
			bootstrapper.gameObject.AddComponent<DungeonsApplication>();
			bootstrapper.gameObject.AddComponent<LightManager>();
			bootstrapper.gameObject.AddComponent<VideoStateManager>();
			foreach (Type type in Scene.Managers)
			{
				Scene.Make(type, scene, bootstrapper);
			}
			Transform achievements = Scene.Make(typeof(AchievementManagerDOTE), scene, bootstrapper).transform;
			achievements.gameObject.AddComponent<Singleton>();
			Scene.Make(typeof(LocalAchievementManagerDOTE), scene, achievements);
			Scene.Make(typeof(SteamAchivementManagerDOTE), scene, achievements);
			Scene.Make(typeof(OutGameView), scene, null);
			Scene.Make(typeof(GameLoadingView), scene, null);
			Scene.Make(typeof(GameView), scene, null);
			GameObject level = new GameObject("Scene");
			level.SetActive(false);
			foreach (Type type in Scene.Singletons)
			{
				Scene.Make(type, scene, level.transform).gameObject.AddComponent<Singleton>();
			}
			foreach (Type type in typeof(Dungeon).Assembly.GetTypes())
			{
				if ((typeof(Cyrotor.Unity.Gui.GuiPanel).IsAssignableFrom(type) || typeof(Cyrotor.Unity.Gui.GuiScreen).IsAssignableFrom(type)) && !type.IsAbstract && Array.IndexOf(Scene.PanelBases, type) < 0)
				{
					Scene.Make(type, scene, level.transform).gameObject.AddComponent<Singleton>();
				}
			}
			((RuntimeManager)scene[typeof(RuntimeManager)]).RuntimeChange += (sender, e) => level.SetActive(true);
			((SessionManager)scene[typeof(SessionManager)]).SessionClass = typeof(Session);
			Scene.Set(scene[typeof(OutGameView)], "screenName", "MainMenuScreen");
			Scene.Set(scene[typeof(GameLoadingView)], "screenName", "GameLoadingScreen");
			Scene.Set(scene[typeof(GameView)], "screenName", "MainGameScreen");
			Component camera = scene[typeof(GameCameraManager)];
			string[] names = { "controlsMoveSpeed", "defaultSmoothedFocusMoveSpeed", "defaultLinearFocusMoveSpeed", "visibilityMaxXDelta", "visibilityMaxZDelta", "positionTolerance", "defaultScale", "zoomInSpeed", "zoomInScale", "zoomOutDuration", "scaleTargetTolerance", "zoomMinDuration", "tacticalMapCameraSizeFactor", "tacticalMapCameraInitSize" };
			float[] values = { 10f, 10f, 20f, 10f, 10f, 0.1f, 1f, 2f, 2f, 0.5f, 0.01f, 1f, 1.1f, 540f };
			for (int i = 0; i < names.Length; i++)
			{
				Scene.Set(camera, names[i], values[i]);
			}
			Component menu = scene[typeof(MainMenuPanel)];
			foreach (string logo in new string[] { "G2GLogoNormal", "G2GLogoHover", "cyrotorLogoNormal", "cyrotorLogoHover" })
			{
				Scene.Set(Scene.Get(menu, logo).gameObject.AddComponent<DynamicTextureLoader>(), "texturePath", string.Empty);
			}
			Scene.Get(menu, "continueButton").gameObject.AddComponent<AgeTooltip>();
			Scene.Bind(menu, "continueButton", "OnContinueButtonClick");
			Scene.Bind(menu, "multiplayerButton", "OnMultiplayerButtonClick");
			Component pad = scene[typeof(HeroesPadPanel)];
			AgeControlToggle[] toggles = new AgeControlToggle[5];
			for (int i = 0; i < toggles.Length; i++)
			{
				toggles[i] = new GameObject("tabToggle" + i).AddComponent<AgeControlToggle>();
				toggles[i].transform.SetParent(pad.transform);
			}
			Scene.Set(pad, "tabTogglesArray", toggles);
			scene[typeof(MoviePanel)].gameObject.AddComponent<AgePrimitiveMovie>();
			List<SpriteAnimationRuntime2> ships = new List<SpriteAnimationRuntime2>();
			foreach (ShipConfig ship in Databases.GetDatabase<ShipConfig>(true).GetValues())
			{
				ships.Add(PlayerLoop.Make<SpriteAnimationRuntime2>((string)ship.Name, false));
				ships[ships.Count - 1].transform.SetParent(scene[typeof(ShipSelectionCamera)].transform);
				ships[ships.Count - 1].gameObject.AddComponent<Animator>();
				Scene.Set(ships[ships.Count - 1], "renderers", new Renderer[] { ships[ships.Count - 1].gameObject.AddComponent<SpriteRenderer>() });
			}
			Scene.Set(scene[typeof(ShipSelectionCamera)], "shipAnimations", ships.ToArray());
			scene[typeof(MainMenuCamera)].gameObject.AddComponent<Camera>();
			scene[typeof(ShipSelectionCamera)].gameObject.AddComponent<Camera>();
			scene[typeof(Dungeon)].gameObject.AddComponent<SingletonNetSyncElement>();
			Player player = PlayerLoop.Make<Player>("Player", true);
			player.gameObject.AddComponent<UniqueIDNetSyncElement>();
			Scene.Set(player.gameObject.AddComponent<UniqueID>(), "instance", player);
			Game game = PlayerLoop.Make<Game>("Game", true);
			Scene.Set(game, "playerPfb", player.gameObject);
			Scene.Set(scene[typeof(GameManager)], "gamePrefab", game.gameObject);
			Scene.Link(scene);
		}

		private static Component Make(Type type, Dictionary<Type, Component> scene, Transform parent)
		{
			Component component = (Component)typeof(PlayerLoop).GetMethod("Make").MakeGenericMethod(type).Invoke(null, new object[] { type.Name, false });
			component.transform.SetParent(parent);
			scene[type] = component;
			return component;
		}

		private static FieldInfo Field(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (field != null)
				{
					return field;
				}
			}
			return null;
		}

		private static Component Get(Component owner, string name)
		{
			return (Component)Scene.Field(owner.GetType(), name).GetValue(owner);
		}

		private static void Bind(Component owner, string name, string method)
		{
			AgeControlButton button = (AgeControlButton)Scene.Get(owner, name);
			UnityEngine.Object.DestroyImmediate(button.OnActivateObject);
			button.OnActivateObject = owner.gameObject;
			button.OnActivateMethod = method;
		}

		private static void Set(Component owner, string name, object value)
		{
			FieldInfo field = Scene.Field(owner.GetType(), name);
			Component blank = field.GetValue(owner) as Component;
			GameObject blankObject = blank != null ? blank.gameObject : field.GetValue(owner) as GameObject;
			field.SetValue(owner, value);
			if (blankObject != null && blankObject.transform.parent == owner.transform && blankObject.name == name)
			{
				UnityEngine.Object.DestroyImmediate(blankObject);
			}
		}

		// A field wired with a blank child of a type that the scene holds points at the scene's object instead.
		private static void Link(Dictionary<Type, Component> scene)
		{
			foreach (Component root in new List<Component>(scene.Values))
			{
				foreach (Component owner in root.GetComponentsInChildren<Component>(true))
				{
					for (Type type = owner.GetType(); owner != null && type.Assembly != typeof(GameObject).Assembly; type = type.BaseType)
					{
						foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							Component blank = field.GetValue(owner) as Component;
							Component real;
							if (blank != null && blank.name == field.Name && blank.transform.parent == owner.transform && scene.TryGetValue(blank.GetType(), out real))
							{
								field.SetValue(owner, real);
								UnityEngine.Object.DestroyImmediate(blank.gameObject);
							}
						}
					}
				}
			}
		}
	}
}
