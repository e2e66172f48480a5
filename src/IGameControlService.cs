/*
 * Game control service contract: starts, resumes, joins or leaves single-player and multiplayer
 * games, sets construction, selection, destruction and room-power modes, manages hero groups and
 * panels, and governs pausing through a check that can report GUI errors.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IGameControlService : IService
{
	event RoomPowerModeChangedEventHandler OnRoomPowerToggleModeChanged;

	event HeroStatsPanelChangedEventHandler OnHeroStatsPanelChanged;

	bool RoomPowerMode
	{
		get;
	}

	string ConstructionBPName
	{
		get;
		set;
	}

	bool MultipleModuleConstructionsMode
	{
		get;
		set;
	}

	bool MultipleHeroSelectionMode
	{
		get;
		set;
	}

	bool HeroGroupAssignationMode
	{
		get;
		set;
	}

	bool IsMajorModuleCategorySelected
	{
		get;
		set;
	}

	bool IsMinorModuleCategorySelected
	{
		get;
		set;
	}

	bool ModuleDestructionMode
	{
		get;
		set;
	}

	/// <summary>
	/// Jagged array with one StaticString array per group, so the inner arrays can differ in
	/// length.
	/// </summary>
	StaticString[][] HeroGroups
	{
		get;
		set;
	}

	bool ForbidGamePause
	{
		get;
		set;
	}

	void SetRoomPowerToggleMode(bool on);

	void StartNewSinglePlayerGame();

	void StartSavedSinglePlayerGame(string saveKey);

	void StartNextLevelSinglePlayerGame();

	void StartLevelXSinglePlayerGame(int level);

	void StartNewMultiplayerGame();

	/// <summary>
	/// Unlike the single-player saved start, the multiplayer saved start also takes a slot count.
	/// </summary>
	void StartSavedMultiplayerGame(string saveKey, int slotCount);

	void StartNextLevelMultiplayerGame();

	void JoinMultiplayerGame(ulong lobbyID, bool checkLobbyType = true);

	void GoBackToMainMenu(bool killAutoSave = true);

	void SetHeroStatsPanelDisplay(bool on, bool displayInventory = true, bool autoHideMerchantPanel = true);

	void ToggleHeroStatsPanelDisplay();

	void ClosePanelsAtStartOfInteraction();

	void SetSharedInventoryPanelDisplay(bool on);

	/// <summary>
	/// guiErrors defaults to null, so callers that need only the yes-or-no answer can omit it.
	/// </summary>
	bool CanPauseGame(List<GuiError> guiErrors = null, bool ignoreShipConfig = false);

	void ToggleGamePause();

	void SetGamePause(bool paused, bool ignoreCheck = false);

	void AssignHeroGroup(int index);
}
