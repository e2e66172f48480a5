/*
 * Numbers the singleton remote calls; all of them here belong to the Dungeon group. Every member
 * has an explicit value, so reordering or inserting members never changes an existing number.
 * Request and Do pairs sit next to each other, for example RequestMoveItemToBackpackInventory at
 * 19 and DoMoveItemToBackpackInventory at 20.
 */
using Cyrotor;
using Cyrotor.Unity.Localization;
using UnityEngine;

public enum SingletonRPC
{
    /// Dungeon : 0 - 50
    Dungeon_EnqueueEventNotification = 0,
    Dungeon_InstantiateGameStartHero = 1,
    Dungeon_OnCrystalPluggedOnExitSlot = 2,
    Dungeon_DoLevelOver = 3,
    Dungeon_HeartBeat = 4,
    Dungeon_ShowVictoryPanel = 5,
    Dungeon_IncrementDynamicRoomEventCount = 6,
    Dungeon_DoSpawnItem = 7,
    Dungeon_DoSpawnHero = 8,
    Dungeon_DoSpawnNPC = 9,
    Dungeon_InstantiateMob = 10,
    Dungeon_DoSpawnExit = 11,
    Dungeon_DoSpecialModuleSpawnFeedback = 12,
    Dungeon_DoSpawnToxicCloud = 13,
    Dungeon_BuildBackpackInventoryItem = 14,
    Dungeon_InstantiateLevelPersistentHero = 15,
    Dungeon_InstantiateSavedHero = 16,
    Dungeon_DoAddDust = 17,
    Dungeon_DoSaveAndQuit = 18,
    Dungeon_RequestMoveItemToBackpackInventory = 19,
    Dungeon_DoMoveItemToBackpackInventory = 20,
    Dungeon_RequestMoveItemToSharedInventory = 21,
    Dungeon_DoMoveItemToSharedInventory = 22,
    Dungeon_SetResearchableBPByCategory = 23,
    Dungeon_RequestResearchesReset = 24,
    Dungeon_DoResearchesReset = 25,
    Dungeon_InstantiateTamedMob = 26,
    Dungeon_TameMob = 27,
    Dungeon_DoRemoveItem = 28,
    /// <summary>
    /// At 10000, INVALID lies far outside the Dungeon range, so it cannot collide with the values 0
    /// to 28 in use.
    /// </summary>
    INVALID = 10000
}
