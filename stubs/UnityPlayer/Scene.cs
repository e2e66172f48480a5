// The host's part (a stand-in for the Unity player): the objects of the game's first scene, built in code.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using UnityEngine;

namespace UnityPlayer
{
	public static partial class Scene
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
			typeof(AgeManager), typeof(GameNetworkManager), typeof(DungeonGenerator2), typeof(TemplateManager),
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
		// Started with --no-steam, the NoSteam managers stand for the Steam ones; started with --xbox-one, the scene is the console's (Scene.Xbox).
		public static void Build(params string[] arguments)
		{
			bool xbox = Array.IndexOf(arguments, "--xbox-one") >= 0;
			// The player runs in the game's folder, the one holding Public/ (HashManager reads it by relative path).
			for (string folder = AppContext.BaseDirectory; folder != null; folder = System.IO.Path.GetDirectoryName(folder))
			{
				if (System.IO.Directory.Exists(System.IO.Path.Combine(folder, "Public")))
				{
					Environment.CurrentDirectory = folder;
					break;
				}
			}
			Dictionary<Type, Component> scene = new Dictionary<Type, Component>();
			Transform bootstrapper = (xbox ? PlayerLoop.Make<XboxVideoBootstrapper>("Bootstrapper", false) : PlayerLoop.Make<Bootstrapper>("Bootstrapper", false)).transform;
			bootstrapper.gameObject.AddComponent<DungeonsApplication>();
			bootstrapper.gameObject.AddComponent<LightManager>();
			bootstrapper.gameObject.AddComponent<VideoStateManager>();
			List<Type> managers = new List<Type>(Scene.Managers);
			if (Array.IndexOf(arguments, "--no-steam") >= 0)
			{
				managers[0] = typeof(NoSteamManager);
				managers[1] = typeof(NoSteamNetworkingManager);
			}
			if (xbox)
			{
				Scene.XboxManagers(managers);
			}
			foreach (Type type in managers)
			{
				Scene.Make(type, scene, bootstrapper);
			}
			Transform achievements = Scene.Make(typeof(AchievementManagerDOTE), scene, bootstrapper).transform;
			achievements.gameObject.AddComponent<Singleton>();
			Scene.Make(typeof(LocalAchievementManagerDOTE), scene, achievements);
			Scene.Make(xbox ? typeof(XboxOneAchievementManagerDOTE) : typeof(SteamAchivementManagerDOTE), scene, achievements);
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
			scene[typeof(CameraDragSupport)].gameObject.AddComponent<CamDragSupportCursorTarget>();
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
			RuntimeAnimatorController shipController = new RuntimeAnimatorController();
			shipController.animationClips = new AnimationClip[] { Scene.Clip("IsSelected", "OnShipArrived"), Scene.Clip("OnConfirm", "OnConfirmEnd") };
			foreach (ShipConfig ship in Databases.GetDatabase<ShipConfig>(true).GetValues())
			{
				ships.Add(PlayerLoop.Make<SpriteAnimationRuntime2>((string)ship.Name, false));
				ships[ships.Count - 1].transform.SetParent(scene[typeof(ShipSelectionCamera)].transform);
				ships[ships.Count - 1].gameObject.AddComponent<Animator>().runtimeAnimatorController = shipController;
				Scene.Set(ships[ships.Count - 1], "renderers", new Renderer[] { ships[ships.Count - 1].gameObject.AddComponent<SpriteRenderer>() });
			}
			Scene.Set(scene[typeof(ShipSelectionCamera)], "shipAnimations", ships.ToArray());
			Component selection = scene[typeof(GameSelectionPanel)];
			HeroSelectionItem hero = PlayerLoop.Make<HeroSelectionItem>("HeroSelectionItem", true);
			AgeTransform[] highlights = new AgeTransform[(int)Scene.Field(typeof(GameSelectionPanel), "maxHeroCount").GetValue(selection)];
			for (int i = 0; i < highlights.Length; i++)
			{
				highlights[i] = new GameObject("heroHighlight" + i).AddComponent<AgeTransform>();
				highlights[i].transform.SetParent(hero.transform);
			}
			Scene.Set(hero, "heroHighlights", highlights);
			Scene.Set(selection, "heroSelectionPfb", hero.transform);
			Scene.Get(scene[typeof(LoadingPanel)], "levelImage").gameObject.AddComponent<DynamicTextureLoader>();
			Transform inventoryList = PlayerLoop.Make<InventoryListPanel>("InventoryListPanel", true).transform;
			foreach (Component inventory in new List<Component>(scene.Values))
			{
				if (inventory is InventoryPanel)
				{
					Scene.Set(inventory, "inventoryListPrefab", inventoryList);
				}
			}
			Scene.Get(scene[typeof(CrystalLiftPanel)], "buttonImage").gameObject.AddComponent<DynamicTextureLoader>();
			Scene.Get(scene[typeof(CrystalLiftPanel)], "buttonHightlightImage").gameObject.AddComponent<DynamicTextureLoader>();
			Scene.Get(scene[typeof(DustBarPanel)], "roomEnergyBackground").gameObject.AddComponent<AgePrimitiveImage>();
			Scene.Set(scene[typeof(DustBarPanel)], "roomEnergyPfb", PlayerLoop.Make<RoomEnergyItem>("RoomEnergyItem", true).transform);
			AgeControlToggle dustBar = scene[typeof(DustBarPanel)].gameObject.AddComponent<AgeControlToggle>();
			dustBar.OnSwitchObject = scene[typeof(DustBarPanel)].gameObject;
			dustBar.OnSwitchMethod = "OnDustBarClick";
			Component notification = scene[typeof(NotificationPanel)];
			AgeModifierAlpha fade = Scene.Get(notification, "notificationArea").gameObject.AddComponent<AgeModifierAlpha>();
			fade.StartAlpha = 1f;
			fade.Duration = 4f;
			Scene.Set(notification, "minDisplayDuration", 2f);
			Scene.Set(notification, "maxDisplayDuration", 4f);
			Scene.Bind(notification, "button", "OnNotifClick");
			HeroItem heroItem = PlayerLoop.Make<HeroItem>("HeroItem", true);
			heroItem.gameObject.AddComponent<AgeControlToggle>();
			Scene.Get(heroItem, "backgroundPortrait").gameObject.AddComponent<AgeModifierColorSwitch>();
			Scene.Get(heroItem, "operateIcon").gameObject.AddComponent<AgePrimitiveImage>();
			Scene.Set(scene[typeof(HeroListPanel)], "heroPanelPrefab", heroItem.transform);
			foreach (string feedback in new string[] { "foodFeedbackLabels", "industryFeedbackLabels", "scienceFeedbackLabels", "dustFeedbackLabels" })
			{
				AgePrimitiveLabel label = new GameObject(feedback + "0").AddComponent<AgePrimitiveLabel>();
				label.transform.SetParent(scene[typeof(MainGameScreen)].transform);
				Scene.Set(scene[typeof(MainGameScreen)], feedback, new AgePrimitiveLabel[] { label });
			}
			FIDSLootFeedbackItem lootFeedback = PlayerLoop.Make<FIDSLootFeedbackItem>("FIDSLootFeedbackItem", true);
			lootFeedback.gameObject.AddComponent<AgeTransform>();
			lootFeedback.gameObject.AddComponent<GameToScreenPositionSync>();
			Scene.Set(scene[typeof(MainGameScreen)], "fidsLootFeedbackPfb", lootFeedback.gameObject);
			CompetitorSlot slot = PlayerLoop.Make<CompetitorSlot>("CompetitorSlot", true);
			slot.gameObject.AddComponent<AgeTransform>();
			foreach (string bar in new string[] { "damagesStatBar", "lifeStatBar", "speedStatBar", "witStatBar" })
			{
				Scene.Get(slot, bar).gameObject.AddComponent<AgePrimitiveImage>();
			}
			Scene.Set(selection, "competitorSlotPrefab", slot.gameObject);
			foreach (string loader in new string[] { "shipLockedIconAutoLoader", "shipPreviousIconAutoLoader", "shipNextIconAutoLoader" })
			{
				Scene.Get(selection, loader).gameObject.AddComponent<AgePrimitiveImage>();
			}
			scene[typeof(MainMenuCamera)].gameObject.AddComponent<Camera>();
			scene[typeof(ShipSelectionCamera)].gameObject.AddComponent<Camera>();
			Player player = PlayerLoop.Make<Player>("Player", true);
			Scene.Set(player.gameObject.AddComponent<UniqueIDNetSyncElement>().GetComponent<UniqueID>(), "instance", player);
			Game game = PlayerLoop.Make<Game>("Game", true);
			Dungeon dungeon = PlayerLoop.Make<Dungeon>("Dungeon", true);
			Scene.Set(dungeon.GetComponent<UniqueID>(), "instance", dungeon);
			dungeon.gameObject.AddComponent<SingletonNetSyncElement>();
			dungeon.gameObject.AddComponent<Singleton>();
			dungeon.transform.SetParent(game.transform);
			foreach (BluePrintConfig bluePrint in Databases.GetDatabase<BluePrintConfig>(true).GetValues())
			{
				((GameObject)Resources.Load("VFX/Modules/" + bluePrint.ModuleName + "/LVL" + bluePrint.ModuleLevel, typeof(GameObject))).AddComponent<ParticleSystem>();
			}
			for (int stage = 2; stage <= 4; stage++)
			{
				((GameObject)Resources.Load("VFX/Modules/SpecialModule_Artifact/LVL1_" + stage, typeof(GameObject))).AddComponent<ParticleSystem>();
			}
			foreach (SteleTypeEventConfig steleType in Databases.GetDatabase<GameConfig>(true).GetValues()[0].SteleTypeEventConfigs)
			{
				((GameObject)Resources.Load("VFX/Modules/SpecialModule_Stele/LVL1_" + steleType.Name, typeof(GameObject))).AddComponent<ParticleSystem>();
			}
			foreach (AttackTypeConfig attack in Databases.GetDatabase<AttackTypeConfig>(true).GetValues())
			{
				((GameObject)Resources.Load("VFX/Attack/" + attack.Name, typeof(GameObject))).AddComponent<ParticleSystem>();
				((GameObject)Resources.Load("VFX/Impact/" + attack.Name, typeof(GameObject))).AddComponent<ParticleSystem>();
			}
			Scene.Set(scene[typeof(SelectableManager)], "defaultCategoryConfig", new SelectionCategoryConfig { EnableNonContextualControl = true, EnableGameMenuOrCloseTopMenuControl = true });
			DungeonContent.Wire((DungeonGenerator2)scene[typeof(DungeonGenerator2)], (TemplateManager)scene[typeof(TemplateManager)], dungeon);
			Scene.Set(game, "playerPfb", player.gameObject);
			Scene.Set(scene[typeof(GameManager)], "gamePrefab", game.gameObject);
			Scene.Menus(scene);
			Scene.InGame(scene);
			Scene.Tooltips(scene);
			Scene.LevelEnd(scene);
			Scene.Link(scene);
			Scene.Pad(scene);
			if (xbox)
			{
				Scene.Xbox(scene);
			}
		}

		// What the menus' prefabs wire: the gameplay resolution, the options panel's controls and its key-binding row, the album's pages, a lobby slot's numbers and the ready toggle, the chat panels' input field and line;
		// the main menu's selection category, the multiplayer save list's line, the session list's line and filter, the lobby's difficulty and lobby type toggles and a slot's invite button.
		private static void Menus(Dictionary<Type, Component> scene)
		{
			Scene.Set(scene[typeof(GameResolutionManager)], "gameplayResolution", new ScreenResolution { Width = 960, Height = 540 });
			Component options = scene[typeof(OptionsPanel)];
			Scene.Set(options, "displayedVolumeMultiplier", 100f);
			string[] controls = { "resolutionDropList", "resolutionModeDropList", "fullscreenToggle", "highDefinitionUIToggle", "vSyncToggle", "controlSchemeToggle", "masterVolSlider", "bgmVolSlider", "ambianceVolSlider", "sfxVolSlider", "guiVolSlider" };
			string[] handlers = { "OnSelectResolution", "OnSelectResolutionMode", "OnToggleFullscreen", "OnToggleHighDefinitionUI", "OnToggleVSync", "OnToggleControlScheme", "OnMasterVolumeSliderDrag", "OnBGMVolumeSliderDrag", "OnAmbianceVolumeSliderDrag", "OnSFXVolumeSliderDrag", "OnGUIVolumeSliderDrag" };
			for (int i = 0; i < controls.Length; i++)
			{
				AgeControl control = (AgeControl)Scene.Get(options, controls[i]);
				string kind = control is AgeControlDropList ? "Selection" : (control is AgeControlToggle ? "Switch" : "Drag");
				Scene.Set(control, "On" + kind + "Object", options.gameObject);
				Scene.Set(control, "On" + kind + "Method", handlers[i]);
				control.AgeTransform.Width = 100f;
			}
			GameUI.Scripts.ControlBindingLine line = PlayerLoop.Make<GameUI.Scripts.ControlBindingLine>("ControlBindingLine", true);
			line.gameObject.AddComponent<AgeTransform>();
			line.BindingTextFields = new KeyBindingTextField[2];
			for (int i = 0; i < line.BindingTextFields.Length; i++)
			{
				GameObject field = new GameObject("Binding" + i);
				field.transform.SetParent(line.transform);
				line.BindingTextFields[i] = field.AddComponent<KeyBindingTextField>();
				line.BindingTextFields[i].OnKeyDownObject = line.BindingTextFields[i].OnFocusGainObject = line.BindingTextFields[i].OnFocusLossObject = line.gameObject;
				line.BindingTextFields[i].OnKeyDownMethod = "OnBindingKeyDown";
				line.BindingTextFields[i].OnFocusGainMethod = "OnBindingGainFocus";
				line.BindingTextFields[i].OnFocusLossMethod = "OnBindingLooseFocus";
			}
			Scene.Set(options, "controlBindingLinePrefab", line.transform);
			for (int i = 0; i < 2; i++)
			{
				GameObject page = new GameObject("Page" + i);
				page.transform.SetParent(Scene.Get(scene[typeof(Album)], "pageContainer").transform);
				page.SetActive(false);
				GameObject picture = new GameObject("Picture" + i);
				picture.transform.SetParent(page.transform);
				picture.AddComponent<SpriteRenderer>();
				Scene.Set(picture.AddComponent<PictureAchievementUnlock>(), "unlockingAchievement", i == 0 ? AchievementName.HERO_H0001_UNLOCKER : AchievementName.OPENER);
			}
			CompetitorSlot slot = ((GameObject)Scene.Field(typeof(GameSelectionPanel), "competitorSlotPrefab").GetValue(scene[typeof(GameSelectionPanel)])).GetComponent<CompetitorSlot>();
			AgeTransform[] numbers = new AgeTransform[4];
			for (int i = 0; i < numbers.Length; i++)
			{
				numbers[i] = new GameObject("slotNumber" + i).AddComponent<AgeTransform>();
				numbers[i].transform.SetParent(slot.transform);
			}
			Scene.Set(slot, "slotNumbers", numbers);
			Component ready = Scene.Get(scene[typeof(GameSelectionPanel)], "startReadyToggle");
			Scene.Set(ready, "OnSwitchObject", scene[typeof(GameSelectionPanel)].gameObject);
			Scene.Set(ready, "OnSwitchMethod", "OnStartReadyToggleCB");
			AgePrimitiveLabel chatLine = PlayerLoop.Make<AgePrimitiveLabel>("ChatLineLabel", true);
			foreach (Component chat in new List<Component>(scene.Values))
			{
				if (chat is ChatPanel)
				{
					Scene.Set(chat, "ChatLineLabelPrefab", chatLine.transform);
					string[] events = { "Validate", "FocusGain", "FocusLoss", "KeyDown" };
					string[] chatHandlers = { "OnChatFieldValidate", "OnChatFieldGainFocus", "OnChatFieldLoseFocus", "OnKeyDown" };
					for (int i = 0; i < events.Length; i++)
					{
						Scene.Set(((ChatPanel)chat).InputTextField, "On" + events[i] + "Object", chat.gameObject);
						Scene.Set(((ChatPanel)chat).InputTextField, "On" + events[i] + "Method", chatHandlers[i]);
					}
				}
			}
			// The main menu sets its category while it shows; it is the lowest, so hiding it reverts to none.
			Scene.Set(Scene.PadCategorySetter(scene[typeof(MainMenuPanel)].gameObject, SelectionCategory.MainMenu), "revertCategoryOnHide", false);
			MPSaveLine saveLine = PlayerLoop.Make<MPSaveLine>("MPSaveLine", true);
			Scene.Line(saveLine, "OnClick");
			Scene.Set(scene[typeof(MPSaveListPanel)], "linePrefab", saveLine.transform);
			GameSessionLine sessionLine = PlayerLoop.Make<GameSessionLine>("GameSessionLine", true);
			Scene.Line(sessionLine, "OnClickLineCB");
			Scene.Set(scene[typeof(SessionListPanel)], "gameSessionLinePrefab", sessionLine.transform);
			Component filter = Scene.Get(scene[typeof(SessionListPanel)], "filterDropList");
			Scene.Set(filter, "OnSelectionObject", scene[typeof(SessionListPanel)].gameObject);
			Scene.Set(filter, "OnSelectionMethod", "OnSelectFilter");
			Component lobby = scene[typeof(GameSelectionPanel)];
			GameDifficultyToggle[] difficulties = new GameDifficultyToggle[] { new GameDifficultyToggle { Difficulty = GameDifficulty.Easy }, new GameDifficultyToggle { Difficulty = GameDifficulty.Normal } };
			for (int i = 0; i < difficulties.Length; i++)
			{
				difficulties[i].Toggle = Scene.Toggle(Scene.Get(lobby, "difficultyGroup"), difficulties[i].Difficulty + "DifficultyToggle", lobby, "On" + difficulties[i].Difficulty + "DifficultyToggleClick");
			}
			Scene.Set(lobby, "gameDifficultyToggles", difficulties);
			LobbyTypeToggle[] lobbyTypes = new LobbyTypeToggle[] { new LobbyTypeToggle { Type = LobbyType.Private }, new LobbyTypeToggle { Type = LobbyType.Friends }, new LobbyTypeToggle { Type = LobbyType.Public } };
			for (int i = 0; i < lobbyTypes.Length; i++)
			{
				lobbyTypes[i].Toggle = Scene.Toggle(Scene.Get(lobby, "lobbyTypeGroup"), lobbyTypes[i].Type + "LobbyToggle", lobby, "On" + lobbyTypes[i].Type + "LobbyToggleClick");
			}
			Scene.Set(lobby, "lobbyTypeToggles", lobbyTypes);
			Scene.Bind(slot, "inviteButton", "OnInviteButtonClick");
		}

		// A table line: a GUI transform clicked as a button bound to the line's handler.
		private static void Line(Component line, string method)
		{
			line.gameObject.AddComponent<AgeTransform>();
			AgeControlButton button = line.gameObject.AddComponent<AgeControlButton>();
			button.OnActivateObject = line.gameObject;
			button.OnActivateMethod = method;
		}

		private static AgeControlToggle Toggle(Component group, string name, Component owner, string method)
		{
			AgeControlToggle toggle = new GameObject(name).AddComponent<AgeControlToggle>();
			toggle.transform.SetParent(group.transform);
			toggle.OnSwitchObject = owner.gameObject;
			toggle.OnSwitchMethod = method;
			return toggle;
		}

		// What the in-game prefabs wire: the selection config that lets keyboard controls through, the construction panel's category toggles and module item, the game menu's save-and-quit button, the backpack inside the shared inventory, the inventory, equipment, skill and research items, the merchant's currency icons (the pad's merchant panel, which registers as the merchant panel, stays off: it belongs to the controller interface), the player list's line with its transfer buttons and toggles, hero transfer and kick buttons, the lag sampling of the network manager.
		private static void InGame(Dictionary<Type, Component> scene)
		{
			Scene.Set(scene[typeof(SelectableManager)], "defaultCategoryConfig", new SelectionCategoryConfig { EnableNonContextualControl = true, EnableGameMenuOrCloseTopMenuControl = true });
			Component construction = scene[typeof(GameUI.Scripts.ConstructionPanel)];
			ConstructionCategoryItem[] categories = new ConstructionCategoryItem[4];
			for (int i = 0; i < categories.Length; i++)
			{
				categories[i] = PlayerLoop.Make<ConstructionCategoryItem>("ConstructionCategoryItem" + i, false);
				categories[i].transform.SetParent(construction.transform);
				categories[i].gameObject.AddComponent<AgeTransform>();
				AgeControlToggle category = categories[i].gameObject.AddComponent<AgeControlToggle>();
				category.OnSwitchObject = construction.gameObject;
				category.OnSwitchMethod = "OnToggleConstructionCategoryCB";
			}
			Scene.Set(construction, "constructionCategoryItems", categories);
			ConstructibleModuleItem module = PlayerLoop.Make<ConstructibleModuleItem>("ConstructibleModuleItem", true);
			module.gameObject.AddComponent<AgeTransform>();
			AgeControlToggle toggle = module.gameObject.AddComponent<AgeControlToggle>();
			toggle.OnSwitchObject = module.gameObject;
			toggle.OnSwitchMethod = "OnClick";
			Scene.Set(module, "toggle", toggle);
			Scene.Set(construction, "constructionOptionPrefab", module.transform);
			Component destruction = Scene.Get(construction, "moduleDestructionToggle");
			Scene.Set(destruction, "OnSwitchObject", construction.gameObject);
			Scene.Set(destruction, "OnSwitchMethod", "OnModuleDestructionButtonClick");
			Scene.Get(scene[typeof(GameMenuPanel)], "saveQuitButton").gameObject.AddComponent<AgeTooltip>();
			Scene.Bind(scene[typeof(GameMenuPanel)], "saveQuitButton", "OnSaveQuitButtonClick");
			Scene.Bind(scene[typeof(GameMenuPanel)], "tutorialButton", "OnTutorialButtonClick");
			// The research panel's label, whose text the panel's OnLoad localises with the turns a research takes.
			((AgePrimitiveLabel)Scene.Get(scene[typeof(ResearchPanel)], "turnCountLabel")).Text = "%ResearchTurnCount";
			scene[typeof(SubInventoryPanel)].transform.SetParent(scene[typeof(InventoryPanel)].transform);
			Scene.Set(scene[typeof(SubInventoryPanel)], "subInventoryPanel", null);
			InventoryGuiItem inventoryItem = PlayerLoop.Make<InventoryGuiItem>("InventoryGuiItem", true);
			inventoryItem.gameObject.AddComponent<AgeTooltip>();
			Scene.Bind(inventoryItem, "ItemButton", "OnItemButtonClick");
			Scene.Set(((Transform)Scene.Get(scene[typeof(InventoryPanel)], "inventoryListPrefab")).GetComponent<InventoryListPanel>(), "InventoryItemPrefabMouse", inventoryItem.transform);
			EquipmentSlotItem equipmentSlot = PlayerLoop.Make<EquipmentSlotItem>("EquipmentSlotItem", true);
			equipmentSlot.gameObject.AddComponent<AgeTooltip>();
			Scene.Bind(equipmentSlot, "ItemButton", "OnSlotButtonClick");
			Scene.Set(Scene.Get(scene[typeof(HeroStatsPanel)], "equipmentPanel"), "equipmentSlotPrefab", equipmentSlot.transform);
			ActiveSkillItem activeSkill = PlayerLoop.Make<ActiveSkillItem>("ActiveSkillItem", true);
			activeSkill.gameObject.AddComponent<AgeTooltip>();
			AgeControlButton skillButton = activeSkill.gameObject.AddComponent<AgeControlButton>();
			skillButton.OnActivateObject = activeSkill.gameObject;
			skillButton.OnActivateMethod = "OnClick";
			PassiveSkillItem passiveSkill = PlayerLoop.Make<PassiveSkillItem>("PassiveSkillItem", true);
			passiveSkill.gameObject.AddComponent<AgeTooltip>();
			Scene.Set(scene[typeof(HeroStatsPanel)], "activeSkillPfb", activeSkill.transform);
			Scene.Set(scene[typeof(HeroStatsPanel)], "passiveSkillPfb", passiveSkill.transform);
			Scene.Set(scene[typeof(HeroActiveSkillsPanel)], "activeSkillPfb", activeSkill.transform);
			Scene.Set(scene[typeof(ResearchPanel)], "researchableBPPfb", PlayerLoop.Make<ResearchableBPItem>("ResearchableBPItem", true).gameObject.AddComponent<AgeTransform>().transform);
			scene[typeof(MerchantPadPanel)].gameObject.SetActive(false);
			// The merchant's panels list the inventories themselves (the dungeon's when selling), with no backpack panel of their own.
			foreach (Type merchant in new[] { typeof(MerchantPanel), typeof(MerchantPadPanel) })
			{
				((MerchantPanel)scene[merchant]).FIDSImages = Array.ConvertAll(Enum.GetNames(typeof(FIDS)), currency => Resources.Load<Texture2D>("FIDS/" + currency));
				Scene.Set(scene[merchant], "subInventoryPanel", null);
			}
			foreach (Type anchored in new Type[] { typeof(CrystalPanel), typeof(SituationDialogPanel), typeof(DialogPanel), typeof(HeroRecruitmentPanel), typeof(DustFactoryPanel), typeof(GameUI.Scripts.CryoCapsulePanel) })
			{
				scene[anchored].gameObject.AddComponent<GameToScreenPositionSync>();
			}
			PlayerLine playerLine = PlayerLoop.Make<PlayerLine>("PlayerLine", true);
			foreach (string currency in new string[] { "Food", "Industry", "Science" })
			{
				AgeControlButton transfer = new GameObject("transfer" + currency + "Button").AddComponent<AgeControlButton>();
				transfer.transform.SetParent(playerLine.transform);
				transfer.OnActivateObject = playerLine.gameObject;
				transfer.OnActivateMethod = "OnTransfer" + currency;
				transfer.OnActivateData = "10";
				Scene.Set(playerLine, "transfer" + currency + "Buttons", new AgeControlButton[] { transfer });
				Component autoTransfer = Scene.Get(playerLine, currency.ToLowerInvariant() + "AutoTransferToggle");
				Scene.Set(autoTransfer, "OnSwitchObject", playerLine.gameObject);
				Scene.Set(autoTransfer, "OnSwitchMethod", "OnAutoTransfer" + currency);
			}
			foreach (string button in new string[] { "kickButton", "transferHeroButton" })
			{
				AgeControlButton control = new GameObject(button).AddComponent<AgeControlButton>();
				control.transform.SetParent(playerLine.transform);
				control.OnActivateObject = playerLine.gameObject;
				control.OnActivateMethod = button == "kickButton" ? "OnKickButtonClick" : "OnHeroTransferButtonClick";
				Scene.Set(playerLine, button + "AgeTfm", control.AgeTransform);
			}
			Scene.Set(playerLine, "transferHeroButtonTooltip", Scene.Get(playerLine, "transferHeroButtonAgeTfm").gameObject.AddComponent<AgeTooltip>());
			Scene.Set(scene[typeof(PlayerListPanel)], "playerFIDSTransferLinePfb", playerLine.transform);
			Scene.Set(scene[typeof(GameNetworkManager)], "lagSampleCount", 10);
			Scene.Set(scene[typeof(GameNetworkManager)], "maxAverageLagBeforeKick", 60f);
		}

		// What the lift's prefab wires: a slot for each of the four heroes and the crystal, animated, and the story dialogs, enabled by the lift; the end-level panel's floor markers and moving labels, the story dialog's anchor and fade; the ending scene: a camera and the heroes walking out; the victory panel's background, the journal's highscore line.
		private static void LevelEnd(Dictionary<Type, Component> scene)
		{
			((StoryDialogManager)scene[typeof(StoryDialogManager)]).enabled = false;
			Component lift = scene[typeof(Lift)];
			LiftHero[] liftHeroes = new LiftHero[4];
			for (int i = 0; i < liftHeroes.Length; i++)
			{
				liftHeroes[i] = PlayerLoop.Make<LiftHero>("LiftHero" + i, false);
				liftHeroes[i].transform.SetParent(lift.transform);
			}
			Scene.Set(lift, "liftHeroes", liftHeroes);
			PlayerLoop.Make<LiftCrystal>("LiftCrystal", false).transform.SetParent(lift.transform);
			DungeonContent.Animated(lift.gameObject);
			Component endLevel = scene[typeof(EndLevelPanel)];
			Scene.Get(endLevel, "portraitPfb").gameObject.AddComponent<AgePrimitiveImage>();
			int floors = 0;
			foreach (ShipConfig ship in Databases.GetDatabase<ShipConfig>(true).GetValues())
			{
				floors = ship.LevelCount < 999 ? Math.Max(floors, ship.LevelCount) : floors;
			}
			AgeTransform[] floorMarkers = new AgeTransform[floors + 1];
			for (int i = 0; i < floorMarkers.Length; i++)
			{
				floorMarkers[i] = new GameObject("floorMarker" + i).AddComponent<AgeTransform>();
				floorMarkers[i].transform.SetParent(endLevel.transform);
			}
			Scene.Set(endLevel, "floorMarkers", floorMarkers);
			foreach (string moving in new string[] { "previousFloorLabel", "nextFloorLabel", "floorCursor" })
			{
				Scene.Get(endLevel, moving).gameObject.AddComponent<AgeModifierPosition>();
			}
			scene[typeof(StoryDialogPanel)].gameObject.AddComponent<GameToScreenPositionSync>();
			scene[typeof(StoryDialogPanel)].gameObject.AddComponent<AgeModifierAlpha>();
			Camera ending = PlayerLoop.Make<Camera>("EndingScene", true);
			for (int i = 0; i < liftHeroes.Length; i++)
			{
				EndingHero hero = PlayerLoop.Make<EndingHero>("EndingHero" + i, true);
				hero.transform.SetParent(ending.transform);
				hero.gameObject.AddComponent<SpriteAnimationRuntime2>();
				Scene.Set(hero, "animDatas", new EndingEntityAnimData[] { new EndingEntityAnimData { IsMoving = true, AnimDirection = Vector3.forward, Duration = 5f, Movement = Vector3.forward, AnimSpeed = 1f } });
			}
			Scene.Set(scene[typeof(Ending)], "endingPrefab", DungeonContent.Animated(ending.gameObject));
			Scene.Get(scene[typeof(VictoryPanel)], "bgImageLoader").gameObject.AddComponent<AgePrimitiveImage>();
			HighscoreItem highscore = PlayerLoop.Make<HighscoreItem>("HighscoreItem", true);
			highscore.gameObject.AddComponent<AgeTransform>();
			Scene.Set(highscore, "heroPortraitPfb", PlayerLoop.Make<HeroHighScorePortraitPanel>("HeroHighScorePortrait", true).transform);
			Scene.Set(scene[typeof(HighscoresPanel)], "highScoreItemPfb", highscore.transform);
			// The journal's statistics: those the game counts across games through the AchievementManagerDOTE.
			StatisticName[] statistics = { StatisticName.GAMES_ATTEMPTED_EASY, StatisticName.GAMES_ATTEMPTED_NORMAL, StatisticName.VICTORY_EASY, StatisticName.VICTORY_NORMAL, StatisticName.MULTIPLAYER_VICTORIES, StatisticName.BEST_FLOOR, StatisticName.MULTIPLAYER_BEST_FLOOR, StatisticName.DOORS_OPENED, StatisticName.MOBS_KILLED, StatisticName.PICTURES_UNLOCKED };
			Scene.Set(scene[typeof(StatsPanel)], "stats", statistics);
			Scene.Set(scene[typeof(StatsPanel)], "statItemPfb", PlayerLoop.Make<StatItem>("StatItem", true).transform);
		}

		// What the tooltip panel's prefab wires, in the GUI root: a feature of each kind that the tooltip service shows for the class a tooltip names, the line prefabs of their effect tables, the description's width, the hero selection tooltip's stat bars;
		// and the tooltips of the items' prefabs: the inventory item's and the skill items' classes, the research item's and its button's, the module item's, the hero selection item's.
		private static void Tooltips(Dictionary<Type, Component> scene)
		{
			AgeTransform panel = new GameObject("GuiTooltip").AddComponent<AgeTransform>();
			panel.transform.SetParent(scene[typeof(AgeManager)].transform);
			foreach (Type feature in new Type[] { typeof(GuiBluePrintTooltip), typeof(GuiItemHeroTooltip), typeof(GuiSkillTooltip), typeof(GuiHeroSelectionTooltip), typeof(PanelFeatureDescription), typeof(PanelFeatureEffects) })
			{
				Scene.Make(feature, scene, panel.transform);
			}
			Transform effect = PlayerLoop.Make<SkillEffectItem>("SkillEffectItem", true).transform;
			Scene.Set(scene[typeof(GuiBluePrintTooltip)], "effectPrefab", effect);
			Scene.Set(scene[typeof(GuiSkillTooltip)], "effectPrefab", effect);
			Scene.Set(scene[typeof(GuiItemHeroTooltip)], "ItemEffectPrefab", PlayerLoop.Make<GuiItemHeroEffectPanel>("GuiItemHeroEffectPanel", true).transform);
			((PanelFeatureDescription)scene[typeof(PanelFeatureDescription)]).AgeTransform.Width = 300f;
			foreach (string bar in new string[] { "damagesStatBar", "lifeStatBar", "speedStatBar", "witStatBar" })
			{
				Scene.Get(Scene.Get(scene[typeof(GuiHeroSelectionTooltip)], "competitorSlot"), bar).gameObject.AddComponent<AgePrimitiveImage>();
			}
			Component inventoryList = ((Transform)Scene.Get(scene[typeof(InventoryPanel)], "inventoryListPrefab")).GetComponent<InventoryListPanel>();
			Scene.Get(inventoryList, "InventoryItemPrefabMouse").GetComponent<AgeTooltip>().Class = "ItemHero";
			Scene.Get(scene[typeof(HeroStatsPanel)], "activeSkillPfb").GetComponent<AgeTooltip>().Class = "Skill";
			Scene.Get(scene[typeof(HeroStatsPanel)], "passiveSkillPfb").GetComponent<AgeTooltip>().Class = "Skill";
			Component research = Scene.Get(scene[typeof(ResearchPanel)], "researchableBPPfb").GetComponent<ResearchableBPItem>();
			AgeTooltip[] researchTooltips = { research.gameObject.AddComponent<AgeTooltip>(), ((AgeTransform)Scene.Get(research, "activateButton")).AgeTooltip };
			foreach (AgeTooltip researchTooltip in researchTooltips)
			{
				researchTooltip.Class = "BluePrint";
			}
			Scene.Set(research, "tooltips", researchTooltips);
			Scene.Get(scene[typeof(GameUI.Scripts.ConstructionPanel)], "constructionOptionPrefab").gameObject.AddComponent<AgeTooltip>();
			Component hero = Scene.Get(scene[typeof(GameSelectionPanel)], "heroSelectionPfb").GetComponent<HeroSelectionItem>();
			Scene.Set(hero, "tooltip", hero.gameObject.AddComponent<AgeTooltip>());
		}

		private static Component Make(Type type, Dictionary<Type, Component> scene, Transform parent)
		{
			Component component = (Component)typeof(PlayerLoop).GetMethod("Make").MakeGenericMethod(type).Invoke(null, new object[] { type.Name, false });
			component.transform.SetParent(parent);
			scene[type] = component;
			return component;
		}

		// A one-second clip of the state that the animator parameter leads to, ending with the sprite animation event.
		internal static AnimationClip Clip(string parameter, string spriteAnimEvent)
		{
			AnimationClip clip = new AnimationClip();
			clip.name = parameter;
			clip.events = new AnimationEvent[] { new AnimationEvent { functionName = "SpriteAnimEvent", stringParameter = spriteAnimEvent, time = 1f } };
			return clip;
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
