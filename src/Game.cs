/*
 * Runs the start and end of a play session. Launch spawns one player object per lobby player ID
 * under this object and finishes on its first step. OnRelease commits achievements, empties the
 * static registries of heroes, mobs, doors, rooms, modules and AI targets, and clears the dungeon
 * and ID counters. It also hides or resets the in-game panels so that a following session starts
 * from empty state.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using GameUI.Scripts;

public class Game : Cyrotor.Unity.Game.Game
{
	[SerializeField]
	private GameObject playerPfb;

	public IEnumerator Launch()
	{
		Diagnostics.Log("Launching game...", new object[0]);
		GameNetworkManager gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		ulong[] playerIDs = gameNetManager.GetLobbyPlayerIDs();
		// Players are created in the order the lobby returns the IDs, and each gets its ID through
		// Init right after creation.
		for (int i = 0; i < playerIDs.Length; i++)
		{
			GameObject playerGO = UnityEngine.Object.Instantiate(this.playerPfb, Vector3.zero, Quaternion.identity) as GameObject;
			playerGO.transform.SetParent(base.transform);
			Player player = playerGO.GetComponent<Player>();
			player.Init(playerIDs[i]);
		}
		Diagnostics.Log("Game launched!", new object[0]);
		// Nothing is yielded, so a coroutine driving this method completes on the first MoveNext.
		yield break;
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		Diagnostics.Log("Releasing game...", new object[0]);
		SingletonManager.Get<AchievementManagerDOTE>(true).Commit();
		// These collections are reached through the types rather than an instance, so they outlive
		// the session and would carry stale heroes, mobs and doors into the next one without these
		// calls.
		Hero.LocalPlayerActiveRecruitedHeroes.Clear();
		Hero.DeadHeroes.Clear();
		Hero.RemotePlayersActiveRecruitedHeroes.Clear();
		Hero.SelectedHeroes.Clear();
		Hero.RecentlyDeceasedHeroes.Clear();
		Mob.ActiveMobs.Clear();
		Door.OpenedDoorIDsHistory.Clear();
		Room.CleanedFromModuleSlotsIDs.Clear();
		Module.ClearOwnedActiveModules();
		MajorModule.UnlinkedShopModules.Clear();
		AITarget.ClearActiveTargets();
		SimMonoBehaviour.ClearSimMonoBhvsByName();
		SimMonoBehaviour.ClearTemporarySimDescriptors();
		DungeonGenerator2 dungeonGenerator = SingletonManager.Get<DungeonGenerator2>(true);
		if (dungeonGenerator != null)
		{
			dungeonGenerator.Clear();
		}
		UniqueIDManager.ResetIDs();
		Door.OpenableDoors.Clear();
		LogPanel logPanel = SingletonManager.Get<LogPanel>(true);
		if (logPanel != null)
		{
			logPanel.Reset();
		}
		ChatPanelInGame chatPanelInGame = SingletonManager.Get<ChatPanelInGame>(true);
		if (chatPanelInGame != null)
		{
			chatPanelInGame.InputTextField.ReplaceInputText(string.Empty);
		}
		IInputService inputService = Services.GetService<IInputService>();
		// Category selection and destruction mode are reset only while the player control scheme
		// is active.
		if (inputService.CurrentControlScheme == ControlScheme.ControlScheme_Player)
		{
			ConstructionPanel constructionPanel = SingletonManager.Get<ConstructionPanel>(true);
			if (constructionPanel != null)
			{
				constructionPanel.UnselectCurrentCategory();
				constructionPanel.SetModuleDestructionMode(false);
			}
		}
		SingletonManager.Get<DialogPanel>(true).Hide(true);
		SingletonManager.Get<HeroRecruitmentPanel>(true).Hide(true);
		SingletonManager.Get<DustFactoryPanel>(true).Hide(true);
		SingletonManager.Get<CryoCapsulePanel>(true).Hide(true);
		SingletonManager.Get<ResearchPanel>(true).Hide(true);
		SingletonManager.Get<ResearchingPanel>(true).Hide(true);
		SingletonManager.Get<NotificationPanel>(true).Hide(true);
		SingletonManager.Get<StelePanel>(true).Hide(true);
		SingletonManager.Get<CrystalLiftPanel>(true).Hide(true);
		SingletonManager.Get<TutorialPanel>(true).StopTutorial();
		SingletonManager.Get<TutorialManager>(true).StopTutorial();
		SingletonManager.Get<ShortcutsPanel>(true).Hide(true);
		SingletonManager.Get<InventoryPanel>(true).Hide(true);
		SingletonManager.Get<SubInventoryPanel>(true).Hide(true);
		// MerchantPanel may be absent, so it is checked before hiding.
		if (SingletonManager.Get<MainGameScreen>(true).MerchantPanel != null)
		{
			SingletonManager.Get<MainGameScreen>(true).MerchantPanel.Hide(true);
		}
		Diagnostics.Log("Game release!", new object[0]);
	}
}
