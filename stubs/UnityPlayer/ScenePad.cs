// The host's part (a stand-in for the Unity player): the project's input settings for the pad, and what the controller interface's prefabs wire (selection categories, selectables).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityPlayer
{
	public static partial class Scene
	{
		// The pad's buttons under the names the registry's XBoxOneController bindings give, and the axes InputManager asks for, read from the pad's sticks, d-pad and triggers.
		private static void Pad(Dictionary<Type, Component> scene)
		{
			string[] buttons = { "A", "B", "X", "Y", "LB", "RB", "Back", "Start", "LS", "RS" };
			for (int i = 0; i < buttons.Length; i++)
			{
				PlayerLoop.AddButton(buttons[i], KeyCode.JoystickButton0 + i);
			}
			string[] axes = { "LeftStickHorizontal", "LeftStickVertical", "RightStickHorizontal", "RightStickVertical", "RAxisX", "RAxisY", "DPadHorizontal", "DPadVertical", "LeftTrigger", "RightTrigger" };
			string[] padAxes = { "LeftStickX", "LeftStickY", "RightStickX", "RightStickY", "RightStickX", "RightStickY", "DPadX", "DPadY", "LeftTrigger", "RightTrigger" };
			for (int i = 0; i < axes.Length; i++)
			{
				PlayerLoop.AddPadAxis(axes[i], padAxes[i], axes[i] == "RightTrigger");
			}
			// The selectable manager waits for the input service in the first scene, as the managers do, so that it is on when the main menu first sets its category; it reads the network manager once.
			scene[typeof(SelectableManager)].transform.SetParent(null);
			scene[typeof(GameNetworkManager)].transform.SetParent(null);
			Scene.PadCategories(scene[typeof(SelectableManager)]);
			Scene.Set(scene[typeof(InputManager)], "axisValueThreshold", 0.5f);
			Scene.Set(scene[typeof(InputManager)], "xboxOneControllerName", "controller (xbox one for windows)");
			Scene.PadMenus(scene);
			Scene.PadDungeon();
			Scene.PadConstruction(scene);
			Scene.PadHeroTabs(scene);
			// The merchant's panels as the game's scheme destroyers choose them: the pad's one (which registers as the merchant panel) is destroyed with the keyboard and mouse, the mouse's one with the controller.
			GameObject padMerchant = scene[typeof(MerchantPadPanel)].gameObject;
			Scene.Set(padMerchant.AddComponent<DestroyerIfMouseKeyboard>(), "destroyOnAwake", true);
			Scene.Set(scene[typeof(MerchantPanel)].gameObject.AddComponent<DestroyerIfXB1Controller>(), "destroyOnAwake", true);
			padMerchant.SetActive(true);
			// The inventory lists' items with the pad, selectable in the category of the panel that lists them: the merchant's list is its own, the heroes' equipment tab shows the shared one.
			Transform merchantList = PlayerLoop.Make<InventoryListPanel>("InventoryListPanel", true).transform;
			Scene.Set(padMerchant.GetComponent<MerchantPadPanel>(), "inventoryListPrefab", merchantList);
			Transform[] lists = { (Transform)Scene.Get(scene[typeof(InventoryPanel)], "inventoryListPrefab"), merchantList };
			SelectionCategory[] categories = { SelectionCategory.HeroStatsPanel_Equipment, SelectionCategory.HeroStatsPanel_Merchant };
			for (int i = 0; i < lists.Length; i++)
			{
				lists[i].gameObject.AddComponent<AGEScrollableTableHelper>().ViewportRowCapacity = 4;
				InventoryGuiItem item = PlayerLoop.Make<InventoryGuiItem>("InventoryGuiItem", true);
				item.gameObject.AddComponent<AgeTransform>().Height = 30f;
				item.gameObject.AddComponent<AgeTooltip>();
				Scene.PadSelectable<InventoryItemSelectable>(item.gameObject, categories[i]);
				Scene.Set(lists[i].GetComponent<InventoryListPanel>(), "InventoryItemPrefabPad", item.transform);
			}
			// The shared inventory and the merchant's list stand right of the heroes' tables, the backpack under the shared inventory; each inventory is a button that takes in the item on its way, selectable in the equipment tab's category once an item is chosen.
			((InventoryPanel)scene[typeof(InventoryPanel)]).AgeTransform.X = 400f;
			((AgeTransform)Scene.Get(padMerchant.GetComponent<MerchantPadPanel>(), "iventoryListContainer")).X = 400f;
			((InventoryPanel)scene[typeof(SubInventoryPanel)]).AgeTransform.Y = 200f;
			InventorySelectable[] inventories = new InventorySelectable[2];
			for (int i = 0; i < inventories.Length; i++)
			{
				Component panel = scene[i == 0 ? typeof(InventoryPanel) : typeof(SubInventoryPanel)];
				AgeControlButton panelButton = new GameObject("panelButton").AddComponent<AgeControlButton>();
				panelButton.transform.SetParent(panel.transform);
				panelButton.OnActivateObject = panel.gameObject;
				panelButton.OnActivateMethod = "OnPanelButtonClick";
				panelButton.AgeTransform.Height = 30f;
				inventories[i] = Scene.PadSelectable<InventorySelectable>(panelButton.gameObject, SelectionCategory.HeroStatsPanel_Equipment);
				Scene.Set(inventories[i], "autoRegister", false);
				Scene.Set(inventories[i], "inventoryPanel", panel);
			}
			Scene.Set(scene[typeof(TabHeroesEquipmentPanel)], "inventoriesSelectable", inventories);
			// A selectable's marker is a GUI element.
			foreach (UnityEngine.Object marker in Resources.FindObjectsOfTypeAll(typeof(AGESelectionMarker)))
			{
				((Component)marker).gameObject.AddComponent<AgeTransform>();
			}
		}

		// Each selection category's config: how the stick moves the selection and which controls confirm it.
		private static void PadCategories(Component selectableManager)
		{
			List<SelectionCategoryConfig> configs = new List<SelectionCategoryConfig>();
			foreach (SelectionCategory category in new HashSet<SelectionCategory>((SelectionCategory[])Enum.GetValues(typeof(SelectionCategory))))
			{
				if (category == SelectionCategory.None)
				{
					continue;
				}
				SelectionCategoryConfig config = new SelectionCategoryConfig
				{
					Category = category,
					Mode = SelectionMode.StepByStep,
					DefaultSelectionHeuristic = DefaultSelectionHeuristic.TopLeft,
					AllowDiagonals = true,
					MaxPosDeltaToInputDirAngle = 60f,
					ConfirmControls = new Control[] { Control.Validate }
				};
				switch (category)
				{
				case SelectionCategory.RoomForMove:
				case SelectionCategory.Module:
				case SelectionCategory.RoomForBuild:
					config.EnableNonContextualControl = true;
					config.EnableGameMenuOrCloseTopMenuControl = true;
					break;
				case SelectionCategory.BuildMenu:
					config.Mode = SelectionMode.Radial;
					config.RadialModeXAxis = InputAxis.RAxisX;
					config.RadialModeYAxis = InputAxis.RAxisY;
					config.EnableNonContextualControl = true;
					break;
				}
				configs.Add(config);
			}
			Scene.Set(selectableManager, "defaultCategoryConfig", new SelectionCategoryConfig { EnableNonContextualControl = true, EnableGameMenuOrCloseTopMenuControl = true, ConfirmControls = new Control[0] });
			Scene.Set(selectableManager, "categoryConfigs", configs.ToArray());
		}

		// The main menu's buttons, one under the other, each selectable in the MainMenu category, which the menu sets while it shows.
		private static void PadMenus(Dictionary<Type, Component> scene)
		{
			Component menu = scene[typeof(MainMenuPanel)];
			Transform list = Scene.Get(menu, "mainMenu").transform;
			string[] handlers = { "OnNewGameButtonClick", "OnContinueButtonClick", "OnMultiplayerButtonClick", "OnOptionsButtonClick", "OnJournalButtonClick", "OnAlbumButtonClick", "OnCreditsButtonClick", "OnQuitButtonClick" };
			for (int i = 0; i < handlers.Length; i++)
			{
				AgeControlButton button = handlers[i] == "OnContinueButtonClick" ? (AgeControlButton)Scene.Get(menu, "continueButton") : handlers[i] == "OnMultiplayerButtonClick" ? (AgeControlButton)Scene.Get(menu, "multiplayerButton") : new GameObject(handlers[i].Substring(2, handlers[i].Length - 13) + "Button").AddComponent<AgeControlButton>();
				button.transform.SetParent(list);
				button.OnActivateObject = menu.gameObject;
				button.OnActivateMethod = handlers[i];
				button.AgeTransform.Y = 40f * i;
				button.AgeTransform.Height = 30f;
				Scene.Set(Scene.PadSelectable<AGESelectable>(button.gameObject, SelectionCategory.MainMenu), "monitorVisibilityChanges", true);
			}
			// The game selection: its heroes, each a button that picks it, selectable in the panel's category.
			Component selection = scene[typeof(GameSelectionPanel)];
			Transform hero = (Transform)Scene.Get(selection, "heroSelectionPfb");
			hero.gameObject.AddComponent<AgeTransform>().Height = 30f;
			AgeControlButton heroButton = hero.gameObject.AddComponent<AgeControlButton>();
			heroButton.OnActivateObject = hero.gameObject;
			heroButton.OnActivateMethod = "OnLeftClick";
			Scene.PadSelectable<HeroItemSelectable>(hero.gameObject, SelectionCategory.GameSelectionPanel);
			Scene.PadCategorySetter(selection.gameObject, SelectionCategory.GameSelectionPanel);
		}

		// The floor's prefabs: a room is selectable to move heroes to and to build in, a door, a hero, the crystal and the merchant to send heroes to, a module to destroy; each shows a marker.
		private static void PadDungeon()
		{
			foreach (UnityEngine.Object prefab in Resources.FindObjectsOfTypeAll(typeof(Room)))
			{
				Room room = (Room)prefab;
				Scene.Set(room.GetComponent<RoomForBuildSelectable>(), "category", SelectionCategory.RoomForBuild);
				Scene.PadMarker(room.GetComponent<RoomForMoveSelectable>());
				Scene.PadMarker(room.GetComponent<RoomForBuildSelectable>());
				Scene.PadMarker(Scene.PadSelectable<CrystalSelectable>((GameObject)Scene.Field(typeof(Room), "crystalPfb").GetValue(room), SelectionCategory.RoomForMove));
			}
			foreach (UnityEngine.Object prefab in Resources.FindObjectsOfTypeAll(typeof(Module)))
			{
				Scene.PadMarker(Scene.PadSelectable<ModuleSelectable>(((Component)prefab).gameObject, SelectionCategory.Module));
				Scene.Set(((Component)prefab).GetComponent<ModuleSelectable>(), "autoRegister", false);
			}
			Scene.PadSelectables<DoorSelectable>(typeof(Door));
			Scene.PadSelectables<HeroSelectable>(typeof(Hero));
			Scene.PadSelectables<MerchantSelectable>(typeof(NPCMerchant));
		}

		// Each prefab of the type gets the selectable, in the category to move heroes (a door registers itself when it shows).
		private static void PadSelectables<T>(Type prefabType) where T : GameSelectable
		{
			foreach (UnityEngine.Object prefab in Resources.FindObjectsOfTypeAll(prefabType))
			{
				T selectable = Scene.PadSelectable<T>(((Component)prefab).gameObject, SelectionCategory.RoomForMove);
				Scene.Set(selectable, "autoRegister", prefabType != typeof(Door));
				Scene.PadMarker(selectable);
			}
		}

		// The radial build menu: a toggle for each module category and for destruction, its modules on a wheel, each selectable in the build menu's category.
		private static void PadConstruction(Dictionary<Type, Component> scene)
		{
			Component pane = scene[typeof(ConstructionModeSelectionPane)];
			ConstructionCategoryItem[] categories = new ConstructionCategoryItem[5];
			for (int i = 0; i < categories.Length; i++)
			{
				GameObject category = new GameObject("ConstructionCategoryItem" + i);
				category.transform.SetParent(pane.transform);
				category.AddComponent<AgeTransform>();
				category.AddComponent<AgeControlToggle>();
				categories[i] = category.AddComponent<ConstructionCategoryItem>();
				GameObject newIcon = new GameObject("newIcon");
				newIcon.transform.SetParent(category.transform);
				Scene.Set(categories[i], "newIcon", newIcon.AddComponent<AgeTransform>());
			}
			Scene.Set(pane, "constructionCategoryItems", categories);
			AgeTransform wheel = (AgeTransform)Scene.Get(pane, "constructionOptionsContainer");
			wheel.Width = 200f;
			wheel.Height = 200f;
			string[] options = { "constructionOptionPrefab", "destructionOptionPrefab" };
			for (int i = 0; i < options.Length; i++)
			{
				ConstructibleModuleItem item = PlayerLoop.Make<ConstructibleModuleItem>("ConstructibleModuleItem", true);
				AgeTransform itemTransform = item.gameObject.AddComponent<AgeTransform>();
				itemTransform.Width = 20f;
				itemTransform.Height = 20f;
				Scene.Set(item, "toggle", item.gameObject.AddComponent<AgeControlToggle>());
				if (i == 0)
				{
					Scene.PadSelectable<ConstructibleModuleSelectableRadial>(item.gameObject, SelectionCategory.BuildMenu);
				}
				else
				{
					Scene.PadSelectable<DestructibleModuleSelectableRadial>(item.gameObject, SelectionCategory.BuildMenu);
				}
				Scene.Set(pane, options[i], item.transform);
			}
		}

		// The heroes' pad panel's tabs: each sets its selection category while it shows; a hero's stats line; the system tab's buttons one under the other.
		private static void PadHeroTabs(Dictionary<Type, Component> scene)
		{
			Type[] tabs = { typeof(TabHeroesStatsPanel), typeof(TabHeroesEquipmentPanel), typeof(TabHeroesSkillsPanel), typeof(TabPlayerListPanel), typeof(TabSystemPanel) };
			SelectionCategory[] categories = { SelectionCategory.HeroStatsPanel_Attributes, SelectionCategory.HeroStatsPanel_Equipment, SelectionCategory.HeroStatsPanel_Skills, SelectionCategory.PlayerList, SelectionCategory.SystemMenu };
			for (int i = 0; i < tabs.Length; i++)
			{
				Scene.Set(Scene.PadCategorySetter(scene[tabs[i]].gameObject, categories[i]), "revertCategoryOnHide", false);
			}
			HeroStatsPadLine line = PlayerLoop.Make<HeroStatsPadLine>("HeroStatPadItem", true);
			line.gameObject.AddComponent<AgeTransform>().Height = 30f;
			Scene.PadSelectable<AGESelectable>(line.gameObject, SelectionCategory.HeroStatsPanel_Attributes);
			Scene.Set(scene[typeof(TabHeroesStatsPanel)], "heroStatPrefab", line.transform);
			// The equipment tab and the merchant's panel: a hero's line of equipment slots, one under the other, each selectable in the panel's category (its button puts the chosen item in the slot); the skills tab: a hero's line of active and passive skills, each selectable.
			foreach (Type panel in new[] { typeof(TabHeroesEquipmentPanel), typeof(MerchantPadPanel) })
			{
				HeroEquipementPadPanel equipment = PlayerLoop.Make<HeroEquipementPadPanel>("HeroEquipementPadPanel", true);
				equipment.gameObject.AddComponent<AgeTransform>().Height = 60f;
				EquipmentSlotItem slot = PlayerLoop.Make<EquipmentSlotItem>("EquipmentSlotItem", true);
				slot.gameObject.AddComponent<AgeTransform>().Height = 30f;
				slot.gameObject.AddComponent<AgeTooltip>();
				AgeControlButton slotButton = slot.gameObject.AddComponent<AgeControlButton>();
				slotButton.OnActivateObject = slot.gameObject;
				slotButton.OnActivateMethod = "OnSlotButtonClick";
				Scene.PadSelectable<EquipmentSlotItemSelectable>(slot.gameObject, panel == typeof(MerchantPadPanel) ? SelectionCategory.HeroStatsPanel_Merchant : SelectionCategory.HeroStatsPanel_Equipment);
				Scene.Set(equipment, "equipmentSlotPrefab", slot.transform);
				Scene.Set(scene[panel], "heroEquipementPanelPrefab", equipment.transform);
			}
			HeroSkillsPadLine skills = PlayerLoop.Make<HeroSkillsPadLine>("HeroSkillsPadLine", true);
			skills.gameObject.AddComponent<AgeTransform>().Height = 30f;
			ActiveSkillItem activeSkill = PlayerLoop.Make<ActiveSkillItem>("ActiveSkillItem", true);
			PassiveSkillItem passiveSkill = PlayerLoop.Make<PassiveSkillItem>("PassiveSkillItem", true);
			foreach (Component skill in new Component[] { activeSkill, passiveSkill })
			{
				skill.gameObject.AddComponent<AgeTransform>().Width = 30f;
				skill.gameObject.AddComponent<AgeTooltip>();
				Scene.PadSelectable<AGERowSelectable>(skill.gameObject, SelectionCategory.HeroStatsPanel_Skills);
			}
			Scene.Set(skills, "activeSkillPfb", activeSkill.transform);
			Scene.Set(skills, "passiveSkillPfb", passiveSkill.transform);
			Scene.Set(scene[typeof(TabHeroesSkillsPanel)], "heroSkillsLinePrefab", skills.transform);
			Component system = scene[typeof(TabSystemPanel)];
			Transform frame = Scene.Get(system, "buttonsFrame").transform;
			string[] handlers = { "OnSaveQuitButtonClick", "OnTutorialButtonClick", "OnOptionsButtonClick", "OnControlsOverviewButtonClick", "OnAlbumButtonClick", "OnMainMenuButtonClick" };
			for (int i = 0; i < handlers.Length; i++)
			{
				AgeControlButton button = handlers[i] == "OnSaveQuitButtonClick" ? (AgeControlButton)Scene.Get(system, "saveQuitButton") : handlers[i] == "OnTutorialButtonClick" ? (AgeControlButton)Scene.Get(system, "tutorialButton") : new GameObject(handlers[i].Substring(2, handlers[i].Length - 13) + "Button").AddComponent<AgeControlButton>();
				button.transform.SetParent(frame);
				button.OnActivateObject = system.gameObject;
				button.OnActivateMethod = handlers[i];
				button.AgeTransform.Height = 30f;
				button.gameObject.AddComponent<AgeTooltip>();
				Scene.Set(Scene.PadSelectable<AGESelectable>(button.gameObject, SelectionCategory.SystemMenu), "monitorVisibilityChanges", true);
			}
		}

		private static void PadMarker(GameSelectable selectable)
		{
			SpriteAnimationRuntime2 marker = PlayerLoop.Make<SpriteAnimationRuntime2>("markerAnim", true);
			marker.transform.SetParent(selectable.transform);
			Scene.Set(selectable, "markerAnim", marker);
			DungeonContent.Animated(marker.gameObject);
		}

		private static T PadSelectable<T>(GameObject go, SelectionCategory category) where T : Selectable
		{
			T selectable = go.AddComponent<T>();
			Scene.Set(selectable, "category", category);
			Scene.Set(selectable, "autoRegister", true);
			if (selectable is AGESelectable)
			{
				Scene.Set(selectable, "nextCategory", SelectionCategory.None);
			}
			return selectable;
		}

		private static AGESelectableCategorySetter PadCategorySetter(GameObject go, SelectionCategory category)
		{
			AGESelectableCategorySetter setter = go.AddComponent<AGESelectableCategorySetter>();
			Scene.Set(setter, "category", category);
			return setter;
		}
	}
}
