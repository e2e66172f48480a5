/*
 * Stores, finds and loads game saves on disk and keeps a record of them in the user profile.
 * GameSave names each save with a random key and keeps it as a ".sav" file in the user directory.
 * UserProfile.Data.SaveInfos records the players, the mode (single player or multiplayer) and the
 * kind (user save or auto save) for each key, and every write or delete updates that list, saves
 * the profile and changes the file. Loading tries a user save first, converts an old-format user
 * save into an auto save, and then falls back to the auto save. The data classes carry the
 * serialized state, and several of them have write-only legacy properties whose setters move
 * values from older save layouts into the current fields.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class SerializationManager : Cyrotor.Unity.Serialization.SerializationManager
{
    public SerializationManager()
    {
    }
}

/// <summary>
/// Static helpers that tie save keys, file paths and profile SaveInfo entries together. Each user
/// save and each auto save is tracked by one SaveInfo and one file named after its key.
/// </summary>
public class GameSave
{
    /// <summary>
    /// Appended to a save key to form the file name, so key "ab" is stored as "ab.sav" in the user
    /// directory.
    /// </summary>
    private static readonly string FileExtension;

    /// <summary>
    /// Characters a generated key may use, so a key can be used directly as a file name.
    /// </summary>
    private static readonly string FileNameValidChars;

    /// <summary>
    /// Number of characters GenerateSaveKey draws for each key.
    /// </summary>
    private static readonly int SaveKeyLength;

    /// <summary>
    /// Minimum serial for the older user-save layout, which TryGetDataFromFile reports through its
    /// isOldFormat output and which is then converted to an auto save.
    /// </summary>
    public static readonly short OLD_UserSaveMinSerial;

    /// <summary>
    /// Minimum serial for the current user-save layout.
    /// </summary>
    public static readonly short UserSaveMinSerial;

    /// <summary>
    /// Minimum serial for auto saves, passed as both the current and the old minimum when auto
    /// saves are read.
    /// </summary>
    public static readonly short AutoSaveMinSerial;

    /// <summary>
    /// Sets the constants in one place; the other static members read them.
    /// </summary>
    static GameSave()
    {
        GameSave.FileExtension = ".sav";
        GameSave.FileNameValidChars = "abcdefghijklmnopqrstuvwxzABCDEFGHIJKLMNOPQRSTUVWXZ0123456789()[]-_";
        GameSave.SaveKeyLength = 32;
        GameSave.OLD_UserSaveMinSerial = 15;
        GameSave.UserSaveMinSerial = 16;
        GameSave.AutoSaveMinSerial = 15;
    }

    public GameSave()
    {
    }

    /// <summary>
    /// Key-only lookup with no player IDs, so a save is found only through an existing SaveInfo
    /// with this key. The key is passed by ref to a copy, so the caller's string is not changed.
    /// </summary>
    public static DungeonGenerationSaveData GetBestSaveData(string saveKey, bool multiplayer, bool reportErrors = true)
    {
        return GameSave.GetBestSaveData(null, ref saveKey, multiplayer, reportErrors);
    }

    /// <summary>
    /// Loads the best save: first the user save, then the auto save. On success it returns the
    /// data, and saveKey holds the key that was used. When nothing can be loaded, it logs,
    /// optionally shows a requester, clears saveKey and returns null. When playerIDs is given, the
    /// player match overrides any key the caller passed in.
    /// </summary>
    private static DungeonGenerationSaveData GetBestSaveData(ulong[] playerIDs, ref string saveKey, bool multiplayer, bool reportErrors = true)
    {
        GameSaveData userSaveData;
        bool isOldFormat;
        string saveFilePath = null;
        // Replaces the key with the one of the user save recorded for these exact players and
        // mode, if there is one.
        if (playerIDs != null)
        {
            SaveInfo saveInfo = UserProfile.Data.GetSaveInfo(playerIDs, multiplayer, false);
            if (saveInfo != null)
            {
                saveKey = saveInfo.Key;
            }
        }
        if (saveKey != null)
        {
            // Builds a path only if a non-auto SaveInfo with this key exists, so a key that
            // belongs to an auto save or to no entry gives no user-save path.
            int i = 0;
            while (i < UserProfile.Data.SaveInfos.Count)
            {
                SaveInfo existingSaveInfo = UserProfile.Data.SaveInfos[i];
                if (existingSaveInfo.IsAutoSave || existingSaveInfo.Key != saveKey)
                {
                    i++;
                }
                else
                {
                    saveFilePath = GameSave.GetSaveFilePath(saveKey);
                    break;
                }
            }
        }
        // A file that is listed in the profile but missing from disk is passed over silently, and
        // the search goes on to the auto save.
        if (saveFilePath != null && GameSave.SaveFileExists(saveFilePath))
        {
            // Reads the file against both the current and the old user-save minimum serials, and
            // isOldFormat tells which layout was found.
            if (DataFileManager.TryGetDataFromFile<GameSaveData>(saveFilePath, GameSave.UserSaveMinSerial, GameSave.OLD_UserSaveMinSerial, out userSaveData, out isOldFormat))
            {
                if (!isOldFormat)
                {
                    Diagnostics.Log("Using {0} user save", new object[] { saveFilePath });
                    return userSaveData;
                }
                // An old user save is not returned here. It is rewritten as an auto save and
                // renamed aside, and the auto-save search below then picks up the converted copy.
                Diagnostics.LogWarning("Old user save detected: converting to auto save", new object[0]);
                DungeonGenerationSaveData convertedAutoSaveData = userSaveData.ConvertToAutoSave();
                // With key-only lookup there are no player IDs, so they are taken from the key's
                // SaveInfo. This is needed both to write the new auto save and to let the
                // auto-save lookup below find it.
                if (playerIDs == null)
                {
                    playerIDs = UserProfile.Data.GetSaveInfo(saveKey).PlayerIDs;
                }
                // Writes under a freshly generated key, because the key is null, and replaces any
                // existing auto save for these players.
                GameSave.WriteAutoSaveToFile<DungeonGenerationSaveData>(convertedAutoSaveData, playerIDs, multiplayer, false, null);
                // Renames rather than deletes, so "k.sav" becomes "k.sav.oldusersav.bac" and the
                // original stays on disk.
                GenericUtilities.MoveFileSafe(saveFilePath, string.Concat(saveFilePath, ".oldusersav.bac"));
            }
            else if (reportErrors)
            {
                // An unreadable user save leaves its file in place and falls through to the auto
                // save.
                SingletonManager.Get<RequesterPanel>(true).Display("%InvalidUserSaveMessage", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
            }
        }
        // Clears the user-save path so the auto-save search starts from nothing.
        saveFilePath = null;
        // Switches the key to the auto save for these players when one is recorded; otherwise the
        // user-save key is kept and is only matched if an auto-save entry shares it.
        if (playerIDs != null)
        {
            SaveInfo autoSaveInfo = UserProfile.Data.GetSaveInfo(playerIDs, multiplayer, true);
            if (autoSaveInfo != null)
            {
                saveKey = autoSaveInfo.Key;
            }
        }
        // Mirror of the user-save search, but it accepts only entries flagged IsAutoSave.
        if (saveKey != null)
        {
            int j = 0;
            while (j < UserProfile.Data.SaveInfos.Count)
            {
                SaveInfo existingSaveInfo = UserProfile.Data.SaveInfos[j];
                if (!existingSaveInfo.IsAutoSave || !(existingSaveInfo.Key == saveKey))
                {
                    j++;
                }
                else
                {
                    saveFilePath = GameSave.GetSaveFilePath(saveKey);
                    break;
                }
            }
        }
        if (saveFilePath != null && GameSave.SaveFileExists(saveFilePath))
        {
            DungeonGenerationSaveData autoSaveData;
            // Auto saves have a single layout, so isOldFormat is not looked at here.
            if (DataFileManager.TryGetDataFromFile<DungeonGenerationSaveData>(saveFilePath, GameSave.AutoSaveMinSerial, GameSave.AutoSaveMinSerial, out autoSaveData, out isOldFormat))
            {
                Diagnostics.Log("Using {0} auto save", new object[] { saveFilePath });
                return autoSaveData;
            }
            if (reportErrors)
            {
                SingletonManager.Get<RequesterPanel>(true).Display("%InvalidAutoSaveMessage", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
            }
        }
        // Reached when neither kind of save could be loaded, including when no key or matching
        // entry existed at all.
        Diagnostics.LogError("Unable to load saved game from file!", new object[0]);
        if (reportErrors)
        {
            SingletonManager.Get<RequesterPanel>(true).Display("%NoValidSaveMessage", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle", -1f, true);
        }
        // Cleared so that callers holding the ref key do not keep a key that loaded nothing.
        saveKey = null;
        return null;
    }

    /// <summary>
    /// Returns the single-player auto-save entry for the local player, or null when no profile is
    /// loaded yet or no entry matches.
    /// </summary>
    public static SaveInfo GetSPAutoSaveInfo()
    {
        if (UserProfile.Data == null)
        {
            return null;
        }
        ulong[] localPlayerID = new ulong[] { SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID() };
        return UserProfile.Data.GetSaveInfo(localPlayerID, false, true);
    }

    /// <summary>
    /// Single-player load for the local player with a throwaway key, so the caller does not learn
    /// which key was used.
    /// </summary>
    public static DungeonGenerationSaveData GetBestSPSaveData(bool reportErrors = true)
    {
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
        ulong[] playerIDs = new ulong[] { gameNetworkManager.GetLocalPlayerID() };
        string saveKey = null;
        return GameSave.GetBestSaveData(playerIDs, ref saveKey, false, reportErrors);
    }

    /// <summary>
    /// Same as the overload above, but the chosen key, or null on failure, is written back to the
    /// caller.
    /// </summary>
    public static DungeonGenerationSaveData GetBestSPSaveData(ref string saveKey, bool reportErrors = true)
    {
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
        ulong[] playerIDs = new ulong[] { gameNetworkManager.GetLocalPlayerID() };
        return GameSave.GetBestSaveData(playerIDs, ref saveKey, false, reportErrors);
    }

    /// <summary>
    /// Builds the key one character at a time, each taken from FileNameValidChars at an index from
    /// RandomGenerator.RangeInt.
    /// </summary>
    public static string GenerateSaveKey()
    {
        string saveKey = string.Empty;
        for (int i = 0; i < GameSave.SaveKeyLength; i++)
        {
            saveKey = string.Concat(saveKey, (object)GameSave.FileNameValidChars[RandomGenerator.RangeInt(0, GameSave.FileNameValidChars.Length)]);
        }
        return saveKey;
    }

    /// <summary>
    /// Joins the user directory with key plus ".sav". It does not check that the key is listed in
    /// the profile or that the file exists.
    /// </summary>
    public static string GetSaveFilePath(string saveKey)
    {
        return System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.UserDirectory, string.Concat(saveKey, GameSave.FileExtension));
    }

    /// <summary>
    /// Resolves the file of the profile entry for these players, mode and kind. It returns null
    /// when no profile is loaded or no entry matches.
    /// </summary>
    private static string GetSaveFilePath(ulong[] playerIDs, bool multiplayer, bool autoSave)
    {
        if (UserProfile.Data == null)
        {
            return null;
        }
        SaveInfo saveInfo = UserProfile.Data.GetSaveInfo(playerIDs, multiplayer, autoSave);
        if (saveInfo == null)
        {
            return null;
        }
        return GameSave.GetSaveFilePath(saveInfo.Key);
    }

    public static bool HasSaveFile(string saveKey)
    {
        string saveFilePath = GameSave.GetSaveFilePath(saveKey);
        return GameSave.SaveFileExists(saveFilePath);
    }

    /// <summary>
    /// True if the local player has a single-player user save file. Otherwise an auto save counts
    /// only when its entry is flagged IsInGame and its file exists.
    /// </summary>
    public static bool HasSinglePlayerSaveFile()
    {
        if (GameSave.HasSPUserSaveFile())
        {
            return true;
        }
        SaveInfo sPAutoSaveInfo = GameSave.GetSPAutoSaveInfo();
        // An auto save that is not flagged IsInGame does not count here, even if its file exists.
        if (sPAutoSaveInfo == null || !sPAutoSaveInfo.IsInGame || !GameSave.HasSPAutoSaveFile())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks the local player's single-player auto-save file; a missing profile entry counts as no
    /// file.
    /// </summary>
    public static bool HasSPAutoSaveFile()
    {
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
        ulong[] playerIDs = new ulong[] { gameNetworkManager.GetLocalPlayerID() };
        string saveFilePath = GameSave.GetSaveFilePath(playerIDs, false, true);
        if (saveFilePath == null)
        {
            return false;
        }
        return GameSave.SaveFileExists(saveFilePath);
    }

    /// <summary>
    /// Checks the local player's single-player user-save file; a missing profile entry counts as no
    /// file.
    /// </summary>
    public static bool HasSPUserSaveFile()
    {
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
        ulong[] playerIDs = new ulong[] { gameNetworkManager.GetLocalPlayerID() };
        string saveFilePath = GameSave.GetSaveFilePath(playerIDs, false, false);
        if (saveFilePath == null)
        {
            return false;
        }
        return GameSave.SaveFileExists(saveFilePath);
    }

    public static bool SaveFileExists(string saveFilePath)
    {
        return File.Exists(saveFilePath);
    }

    /// <summary>
    /// Writes data as the auto save for these players and mode, replacing any earlier one. isInGame
    /// is stored on the new entry.
    /// </summary>
    public static SaveInfo WriteAutoSaveToFile<T>(T data, ulong[] playerIDs, bool multiplayer, bool isInGame, string saveKey = null)
        where T : DungeonPersistentGameData
    {
        return GameSave.WriteSaveToFile<T>(data, playerIDs, multiplayer, true, isInGame, saveKey);
    }

    /// <summary>
    /// Shared writer. It removes the old save of the same players, mode and kind, records a new
    /// SaveInfo, saves the profile, and then writes the data file. Returns the new entry.
    /// </summary>
    private static SaveInfo WriteSaveToFile<T>(T data, ulong[] playerIDs, bool multiplayer, bool autoSave, bool isInGame, string saveKey = null) where T : DungeonPersistentGameData
    {
        // keepBackup is false, so the previous file of this kind is deleted outright and its entry
        // is removed before the new one is added. This leaves one entry per players, mode and
        // kind.
        GameSave.DeleteSave(playerIDs, multiplayer, autoSave, false, ".bac");
        // A null or empty key gets a new random key; a given key is reused as it is.
        if (string.IsNullOrEmpty(saveKey))
        {
            saveKey = GameSave.GenerateSaveKey();
        }
        GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
        // Player names are captured at write time, so listings can show them without asking the
        // network manager again.
        string[] playerNames = new string[playerIDs.Length];
        for (int i = 0; i < (int)playerIDs.Length; i++)
        {
            playerNames[i] = gameNetworkManager.GetPlayerName(playerIDs[i]);
        }
        SaveInfo saveInfo = new SaveInfo()
        {
            PlayerIDs = playerIDs,
            PlayerNames = playerNames,
            Key = saveKey,
            IsMultiplayer = multiplayer,
            IsAutoSave = autoSave,
            IsInGame = isInGame
        };
        // The profile is saved before the data file is written.
        UserProfile.Data.SaveInfos.Add(saveInfo);
        UserProfile.SaveToFile();
        // The file path comes from the key only, so writing to an existing key overwrites that
        // file.
        string saveFilePath = GameSave.GetSaveFilePath(saveKey);
        DataFileManager.WriteDataToFile<T>(saveFilePath, data, true);
        Diagnostics.Log("Saved {0} in {1} (mp={2}, auto={3})", new object[] { saveKey, saveFilePath, multiplayer, autoSave });
        return saveInfo;
    }

    /// <summary>
    /// Writes data as the user save for these players and mode. User saves are always recorded with
    /// IsInGame false.
    /// </summary>
    public static SaveInfo WriteUserSaveToFile<T>(T data, ulong[] playerIDs, bool multiplayer, string saveKey = null) where T : DungeonPersistentGameData
    {
        return GameSave.WriteSaveToFile<T>(data, playerIDs, multiplayer, false, false, saveKey);
    }

    /// <summary>
    /// Removes the auto save for these players and mode, optionally renaming its file with
    /// backupExtension instead of deleting it.
    /// </summary>
    public static void DeleteAutoSave(ulong[] playerIDs, bool multiplayer, bool keepBackup = false, string backupExtension = ".bac")
    {
        GameSave.DeleteSave(playerIDs, multiplayer, true, keepBackup, backupExtension);
    }

    /// <summary>
    /// Does nothing if no entry matches. Otherwise it deletes the file or renames it to a backup,
    /// removes the entry and saves the profile. The entry is removed even when the file was already
    /// missing.
    /// </summary>
    private static void DeleteSave(ulong[] playerIDs, bool multiplayer, bool autoSave, bool keepBackup = false, string backupExtension = ".bac")
    {
        SaveInfo saveInfo = UserProfile.Data.GetSaveInfo(playerIDs, multiplayer, autoSave);
        if (saveInfo == null)
        {
            return;
        }
        string saveFilePath = GameSave.GetSaveFilePath(saveInfo.Key);
        if (GameSave.SaveFileExists(saveFilePath))
        {
            if (keepBackup)
            {
                // The backup name is the full path plus the extension, for example "k.sav.bac".
                GenericUtilities.MoveFileSafe(saveFilePath, string.Concat(saveFilePath, backupExtension));
            }
            else
            {
                File.Delete(saveFilePath);
            }
        }
        // Removing the entry means later lookups ignore any backup file left on disk.
        UserProfile.Data.SaveInfos.Remove(saveInfo);
        UserProfile.SaveToFile();
    }

    /// <summary>
    /// Removes the user save for these players and mode, optionally renaming its file with
    /// backupExtension instead of deleting it.
    /// </summary>
    public static void DeleteUserSave(ulong[] playerIDs, bool multiplayer, bool keepBackup = false, string backupExtension = ".bac")
    {
        GameSave.DeleteSave(playerIDs, multiplayer, false, keepBackup, backupExtension);
    }
}

/// <summary>
/// Full mid-level state of a user save, added on top of the fields carried between levels.
/// </summary>
public class GameSaveData : DungeonGenerationSaveData
{
    public int DungeonGeneratorRandomSeed;

    public int DungeonPostGenerationRandomSeed;

    public int Turn;

    public float CurrentLevelDifficulty;

    public int ExitWaveNumber;

    public SelectedMobSaveData[] LevelSelectedMobs;

    public float CurrentLevelTime;

    public Vector3 CameraSupportPosition;

    public RoomPowerData[] PoweredRooms;

    public DoorOpeningData[] OpenedDoorsHistory;

    public int[] RoomsCleanedFromModuleSlotsIDs;

    public HeroSaveData[] Heroes;

    public int[] SelectedHeroIndexes;

    public MerchantSaveData[] Merchants;

    public MinorModuleSaveData[] MinorModules;

    public MajorModuleSaveData[] MajorModules;

    public ModuleSlotSaveData[] ModuleSlots;

    public ArtifactSaveData[] Artifacts;

    public SteleSaveData[] Steles;

    public InventoryItemData[] GeneralInventoryItems;

    public LootItemSaveData[] LootItems;

    public DustLootSaveData[] DustLoots;

    public ExitSaveData[] Exits;

    public ProbabilityConfigOccurrenceCountData[] ProbabilityConfigOccurrenceCounts;

    public DynamicRoomEventCountData[] DynamicRoomEventCounts;

    public MaxedProbabilityConfigPickedElementCountData[] MaxedProbabilityConfigPickedElementCounts;

    public bool ReducedLogPanel;

    public int SelectedRoomId;

    public GameSaveData()
    {
    }

    public DungeonGenerationSaveData ConvertToAutoSave()
    {
        // Copies only the between-level fields and stores one level lower. A user save at Level 5
        // becomes an auto save at Level 4, which GetMPSaveName shows as floor 5 again.
        DungeonGenerationSaveData autoSaveData = new DungeonGenerationSaveData()
        {
            Level = base.Level - 1,
            ShipName = base.ShipName,
            GameDifficulty = base.GameDifficulty,
            Players = base.Players,
            StatisticsKeys = base.StatisticsKeys,
            StatisticsValues = base.StatisticsValues,
            Score = base.Score,
            ResetResearchesCount = base.ResetResearchesCount,
            TotalMissedDoorCount = base.TotalMissedDoorCount,
            HeroConfigNamePool = base.HeroConfigNamePool,
            HeroesPersistent = base.HeroesPersistent,
            UnlockedBluePrints = base.UnlockedBluePrints,
            ResearchableBluePrints = base.ResearchableBluePrints,
            LockedBluePrints = base.LockedBluePrints,
            PreviousLevelSelectedMobNames = base.PreviousLevelSelectedMobNames,
            BackpackInventoryItems = base.BackpackInventoryItems,
            TempSimDescs = base.TempSimDescs,
            StoriesInProgress = base.StoriesInProgress,
            LastStoryPlayed = base.LastStoryPlayed,
            HeroGroups = base.HeroGroups,
            Version = base.Version,
            SteamUserID = base.SteamUserID
        };
        // Replaces the copied HeroesPersistent with one entry built from each in-level hero
        // record.
        autoSaveData.HeroesPersistent = new HeroPersistentData[(int)this.Heroes.Length];
        for (int i = 0; i < (int)this.Heroes.Length; i++)
        {
            // Each converted hero is assigned to the local player, whatever its owner was in the
            // user save.
            autoSaveData.HeroesPersistent[i].OwnerPlayerID = SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID();
            autoSaveData.HeroesPersistent[i].HeroDescName = this.Heroes[i].SimDescName;
            autoSaveData.HeroesPersistent[i].Level = this.Heroes[i].Level;
            autoSaveData.HeroesPersistent[i].UnlockLevel = this.Heroes[i].UnlockLevel;
            autoSaveData.HeroesPersistent[i].Items = this.Heroes[i].Items;
            autoSaveData.HeroesPersistent[i].HasOperatingBonus = this.Heroes[i].HasOperatingBonus;
            autoSaveData.HeroesPersistent[i].FloorRecruited = this.Heroes[i].FloorRecruited;
            autoSaveData.HeroesPersistent[i].IsStartingHero = this.Heroes[i].IsStartingHero;
            autoSaveData.HeroesPersistent[i].PermanentDescriptors = this.Heroes[i].PermanentDescriptors;
        }
        return autoSaveData;
    }
}

/// <summary>
/// Skill cooldown record that converts to and from "SkillName;LastActivityTurn" text.
/// </summary>
public class HeroActiveSkillData
{
    public StaticString SkillName;

    public int LastActivityTurn;

    /// <summary>
    /// Separator for the text form, set in each constructor.
    /// </summary>
    private readonly char serializationSeparator;

    public HeroActiveSkillData()
    {
        this.serializationSeparator = ';';
    }

    /// <summary>
    /// Parses text such as "Heal;12" into SkillName "Heal" and LastActivityTurn 12. Text without a
    /// ';' throws on the index, and a non-numeric turn throws in int.Parse.
    /// </summary>
    public HeroActiveSkillData(string serial)
    {
        this.serializationSeparator = ';';
        string[] serialParts = serial.Split(new char[] { this.serializationSeparator });
        this.SkillName = (StaticString)serialParts[0];
        this.LastActivityTurn = int.Parse(serialParts[1]);
    }

    /// <summary>
    /// Produces the same text form the string constructor reads, so the two round-trip.
    /// </summary>
    public override string ToString()
    {
        return string.Concat((string)this.SkillName, this.serializationSeparator, this.LastActivityTurn);
    }
}

/// <summary>
/// Equipped hero item that converts to and from "Category;Item;Rarity" text.
/// </summary>
public class HeroItemData
{
    public StaticString CategoryName;

    public StaticString ItemDescName;

    public StaticString RarityDescName;

    private readonly char serializationSeparator;

    public HeroItemData()
    {
        this.serializationSeparator = ';';
    }

    /// <summary>
    /// Expects at least three ';'-separated parts; fewer parts throw on the index.
    /// </summary>
    public HeroItemData(string serial)
    {
        this.serializationSeparator = ';';
        string[] serialParts = serial.Split(new char[] { this.serializationSeparator });
        this.CategoryName = (StaticString)serialParts[0];
        this.ItemDescName = (StaticString)serialParts[1];
        this.RarityDescName = (StaticString)serialParts[2];
    }

    public override string ToString()
    {
        return string.Concat((string)this.CategoryName, this.serializationSeparator, (string)this.ItemDescName, this.serializationSeparator, (string)this.RarityDescName);
    }
}

/// <summary>
/// Inventory item that converts to and from "Item;Rarity;Owner;IsGift" text.
/// </summary>
public class InventoryItemData
{
    public StaticString ItemDescName;

    public StaticString RarityDescName;

    public ulong OwnerPlayerID;

    public bool IsGift;

    private readonly char serializationSeparator;

    public InventoryItemData()
    {
        this.serializationSeparator = ';';
    }

    public InventoryItemData(StaticString itemDescName, StaticString rarityDescName, ulong ownerPlayerId, bool isGift)
    {
        this.serializationSeparator = ';';
        this.ItemDescName = itemDescName;
        this.RarityDescName = rarityDescName;
        this.OwnerPlayerID = ownerPlayerId;
        this.IsGift = isGift;
    }

    /// <summary>
    /// Parses text such as "Gem;Rare;;False", where the empty owner part becomes ulong.MaxValue.
    /// The gift part must be text that bool.Parse accepts, such as "True" or "False".
    /// </summary>
    public InventoryItemData(string serial)
    {
        this.serializationSeparator = ';';
        string[] serialParts = serial.Split(new char[] { this.serializationSeparator });
        this.ItemDescName = (StaticString)serialParts[0];
        this.RarityDescName = (StaticString)serialParts[1];
        // An empty owner part maps to ulong.MaxValue. ToString writes that number back in full, so
        // it parses back to the same value.
        this.OwnerPlayerID = (string.IsNullOrEmpty(serialParts[2]) ? ulong.MaxValue : ulong.Parse(serialParts[2]));
        this.IsGift = bool.Parse(serialParts[3]);
    }

    /// <summary>
    /// Writes the four fields with ';' between them, matching the parsing constructor.
    /// </summary>
    public override string ToString()
    {
        return string.Concat(new object[] { this.ItemDescName, this.serializationSeparator, this.RarityDescName, this.serializationSeparator, this.OwnerPlayerID, this.serializationSeparator, this.IsGift });
    }
}

/// <summary>
/// Mob state that converts to and from eight ';'-separated fields: position x, y and z, room ID,
/// name, level, tame kill count and health.
/// </summary>
public class MobSaveData
{
    public Vector3 Position;

    public int ParentRoomID;

    public StaticString SimDescName;

    public int Level;

    public int TameKillCount;

    public float HealthValue;

    private readonly char serializationSeparator;

    public MobSaveData()
    {
        this.serializationSeparator = ';';
    }

    /// <summary>
    /// Parses the fields in the order ToString writes them. Fewer than eight parts or a non-numeric
    /// value throws.
    /// </summary>
    public MobSaveData(string serial)
    {
        this.serializationSeparator = ';';
        string[] serialParts = serial.Split(new char[] { this.serializationSeparator });
        // float.Parse uses the current culture, as does the number formatting in ToString.
        this.Position = new Vector3(float.Parse(serialParts[0]), float.Parse(serialParts[1]), float.Parse(serialParts[2]));
        this.ParentRoomID = int.Parse(serialParts[3]);
        this.SimDescName = (StaticString)serialParts[4];
        this.Level = int.Parse(serialParts[5]);
        this.TameKillCount = int.Parse(serialParts[6]);
        this.HealthValue = float.Parse(serialParts[7]);
    }

    public override string ToString()
    {
        return string.Concat(new object[] { this.Position.x, this.serializationSeparator, this.Position.y, this.serializationSeparator, this.Position.z, this.serializationSeparator, this.ParentRoomID, this.serializationSeparator, this.SimDescName, this.serializationSeparator, this.Level, this.serializationSeparator, this.TameKillCount, this.serializationSeparator, this.HealthValue });
    }
}

/// <summary>
/// Base for saved data, carrying the version, whose Serial drives legacy conversion, and the Steam
/// user ID.
/// </summary>
public class SerializableData
{
    public Cyrotor.Unity.Framework.Version Version;

    public ulong SteamUserID;

    public SerializableData()
    {
    }
}

/// <summary>
/// State carried between levels, used as the base of both user saves and auto saves.
/// </summary>
public class DungeonPersistentGameData : SerializableData
{
    public float DustStock;

    public PlayerSaveData[] Players;

    public StaticString[] StatisticsKeys;

    public float[] StatisticsValues;

    public int Score;

    public int ResetResearchesCount;

    public int TotalMissedDoorCount;

    public StaticString[] HeroConfigNamePool;

    public HeroPersistentData[] HeroesPersistent;

    public BluePrintSaveData[] UnlockedBluePrints;

    public BluePrintSaveData[] ResearchableBluePrints;

    public string[] LockedBluePrints;

    public InventoryItemData[] BackpackInventoryItems;

    public TemporarySimDescriptor[] TempSimDescs;

    public StorySaveData[] StoriesInProgress;

    public string LastStoryPlayed;

    public StaticString[][] HeroGroups;

    public StaticString[] PreviousLevelSelectedMobNames;

    public DungeonPersistentGameData()
    {
    }

    /// <summary>
    /// Counts entries in Players whose IsStillConnected is set.
    /// </summary>
    public int GetStillConnectedPlayerCount()
    {
        int connectedPlayerCount = 0;
        for (int i = 0; i < (int)this.Players.Length; i++)
        {
            if (this.Players[i].IsStillConnected)
            {
                connectedPlayerCount++;
            }
        }
        return connectedPlayerCount;
    }

    /// <summary>
    /// Legacy write-only field. Its getter only logs an error, and its setter moves the value into
    /// the first player when the data's Version.Serial is below 18.
    /// </summary>
    public float FoodStock
    {
        private get
        {
            Diagnostics.LogError("DungeonPersistentGameData.FoodStock shouldn't be accessed!", new object[0]);
            return -1f;
        }
        set
        {
            // Reads Version, so Version must already be assigned when this is set. At Serial 18 or
            // above the value is dropped.
            if (base.Version.Serial < 18)
            {
                Diagnostics.LogWarning("Converting DungeonGenerationSaveData.FoodStock to DungeonGenerationSaveData.Player.FoodStock!", new object[0]);
                // Creates a one-player array for the local player when old data has no Players.
                // The value then goes to player 0.
                if (this.Players == null)
                {
                    this.Players = new PlayerSaveData[1];
                    this.Players[0].ID = SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID();
                }
                this.Players[0].FoodStock = value;
            }
        }
    }

    public float IndustryStock
    {
        private get
        {
            Diagnostics.LogError("DungeonPersistentGameData.IndustryStock shouldn't be accessed!", new object[0]);
            return -1f;
        }
        set
        {
            if (base.Version.Serial < 18)
            {
                Diagnostics.LogWarning("Converting DungeonGenerationSaveData.IndustryStock to DungeonGenerationSaveData.Player.IndustryStock!", new object[0]);
                if (this.Players == null)
                {
                    this.Players = new PlayerSaveData[1];
                    this.Players[0].ID = SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID();
                }
                this.Players[0].IndustryStock = value;
            }
        }
    }

    /// <summary>
    /// Legacy field kept for older data. Setting it converts each config into its Name in
    /// PreviousLevelSelectedMobNames, and getting it logs an error and returns null.
    /// </summary>
    public MobConfig[] PreviousLevelSelectedMobConfigs
    {
        get
        {
            Diagnostics.LogError("Shouldn't have to get DungeonPersistentGameData.PreviousLevelSelectedMobConfigs (DEPRECATED, replaced by DungeonPersistentGameData.PreviousLevelSelectedMobNames)", new object[0]);
            return null;
        }
        set
        {
            // A null assignment leaves PreviousLevelSelectedMobNames as it was.
            if (value != null)
            {
                Diagnostics.LogWarning("Converting DungeonPersistentGameData.PreviousLevelSelectedMobConfigs to DungeonPersistentGameData.PreviousLevelSelectedMobNames!", new object[0]);
                this.PreviousLevelSelectedMobNames = new StaticString[(int)value.Length];
                for (int i = 0; i < (int)value.Length; i++)
                {
                    this.PreviousLevelSelectedMobNames[i] = value[i].Name;
                }
            }
        }
    }

    /// <summary>
    /// Legacy write-only field handled like FoodStock: below Serial 18 the value goes to the first
    /// player's ScienceStock.
    /// </summary>
    public float ScienceStock
    {
        private get
        {
            Diagnostics.LogError("DungeonPersistentGameData.ScienceStock shouldn't be accessed!", new object[0]);
            return -1f;
        }
        set
        {
            if (base.Version.Serial < 18)
            {
                Diagnostics.LogWarning("Converting DungeonGenerationSaveData.ScienceStock to DungeonGenerationSaveData.Player.ScienceStock!", new object[0]);
                if (this.Players == null)
                {
                    this.Players = new PlayerSaveData[1];
                    this.Players[0].ID = SingletonManager.Get<GameNetworkManager>(true).GetLocalPlayerID();
                }
                this.Players[0].ScienceStock = value;
            }
        }
    }
}

/// <summary>
/// One highscore entry stored in the single-player or multiplayer list of the profile.
/// </summary>
public class HighscoreData
{
    public double Time;

    public bool Victory;

    public int Floor;

    public int Score;

    public StaticString ShipName;

    public GameDifficulty Difficulty;

    public StaticString[] HeroesUsed;

    public HighscoreData()
    {
    }
}

/// <summary>
/// Power state of one room in a user save.
/// </summary>
public class RoomPowerData
{
    public int RoomID;

    /// <summary>
    /// Excluded from XML output. Its setter keeps only the account ID as NEW_PowerPlayerID, and its
    /// getter logs an error and returns null.
    /// </summary>
    [XmlIgnore]
    public SteamID PowerPlayerID
    {
        get
        {
            Diagnostics.LogError("Shouldn't have to get RoomPowerData.PowerPlayerID (DEPRECATED, replaced by NEW_PowerPlayerID)", new object[0]);
            return null;
        }
        set
        {
            this.NEW_PowerPlayerID = value.UInt64AccountID;
        }
    }

    /// <summary>
    /// Account ID of the powering player, in the form that replaced PowerPlayerID.
    /// </summary>
    public ulong NEW_PowerPlayerID;

    public bool IsPowered;

    public bool IsUnpoweringWithDelay;

    public bool IsPowerForced;

    public bool IsPowerForcedFromEvent;

    public int EmpTurnsRemaining;

    /// <summary>
    /// A new room record starts powered.
    /// </summary>
    public RoomPowerData()
    {
        this.IsPowered = true;
    }
}

/// <summary>
/// Profile entry that links a save key to its players, mode, kind and in-game flag.
/// </summary>
public class SaveInfo
{
    public string Key;

    public ulong[] PlayerIDs;

    public string[] PlayerNames;

    public bool IsAutoSave;

    public bool IsMultiplayer;

    public bool IsInGame;

    public SaveInfo()
    {
    }

    /// <summary>
    /// Builds a localized multiplayer save title by loading the save itself. Returns null if it
    /// cannot be loaded, in which case requesters may be shown.
    /// </summary>
    public string GetMPSaveName()
    {
        // Key-only lookup, so a key that belongs to an auto save fails the user-save step and is
        // then found by the auto-save step.
        DungeonGenerationSaveData bestSaveData = GameSave.GetBestSaveData(this.Key, true, true);
        if (bestSaveData == null)
        {
            return null;
        }
        string playerNames = string.Empty;
        // Uses the names stored when the save was written, and only falls back to asking the
        // network manager when none were stored. Names are joined with ", ", for example "A, B".
        if (this.PlayerNames != null)
        {
            for (int i = 0; i < (int)this.PlayerNames.Length; i++)
            {
                playerNames = string.Concat(playerNames, this.PlayerNames[i]);
                if (i < (int)this.PlayerNames.Length - 1)
                {
                    playerNames = string.Concat(playerNames, ", ");
                }
            }
        }
        else
        {
            GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
            for (int j = 0; j < (int)this.PlayerIDs.Length; j++)
            {
                playerNames = string.Concat(playerNames, gameNetworkManager.GetPlayerName(this.PlayerIDs[j]));
                if (j < (int)this.PlayerIDs.Length - 1)
                {
                    playerNames = string.Concat(playerNames, ", ");
                }
            }
        }
        // Picks the localized template key by save kind. Its placeholders are replaced below.
        string saveNameKey = (this.IsAutoSave ? "%MPAutoSaveName" : "%MPUserSaveName");
        // Auto saves store the last finished level, so one is added to show the current floor, for
        // example stored 4 shows as floor 5. User saves show Level unchanged.
        return AgeLocalizer.Instance.LocalizeString(saveNameKey).Replace("$PlayerNames", playerNames).Replace("$ShipName", AgeLocalizer.Instance.LocalizeString(string.Concat("%ShipTitle_", (string)bestSaveData.ShipName))).Replace("$FloorNumber", (this.IsAutoSave ? bestSaveData.Level + 1 : bestSaveData.Level).ToString());
    }
}

/// <summary>
/// Per-user profile data, including the list of save entries that GameSave reads and updates.
/// </summary>
public class UserProfileData : SerializableData
{
    public List<SaveInfo> SaveInfos;

    public List<HeroGameStatsData> HeroesGameStats;

    public List<LocalStatData> LocalAchievementStats;

    public List<string> SeenAlbumPictures;

    public List<HighscoreData> HighscoresSP;

    public List<HighscoreData> HighscoresMP;

    public List<StoryStepSaveData> StoryStepStats;

    public List<BackstoryData> BackstoriesUnlocked;

    /// <summary>
    /// Legacy write-only key. A non-empty value is forwarded to UserSaveValidationKey, which adds a
    /// user-save entry.
    /// </summary>
    public string SaveValidationKey
    {
        private get
        {
            Diagnostics.LogError("UserProfileData.SaveValidationKey shouldn't be accessed!", new object[0]);
            return null;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                Diagnostics.LogWarning("Converting UserProfileData.SaveValidationKey to UserProfileData.UserSaveValidationKey!", new object[0]);
                this.UserSaveValidationKey = value;
            }
        }
    }

    /// <summary>
    /// Legacy in-game flag. For profiles below Serial 19 it is copied onto the first single-player
    /// auto-save entry, so such an entry must already be in SaveInfos when this is set.
    /// </summary>
    public bool IsInGame
    {
        private get
        {
            Diagnostics.LogError("UserProfileData.IsInGame shouldn't be accessed!", new object[0]);
            return false;
        }
        set
        {
            // At Serial 19 or later the flag is already stored on each SaveInfo, so the value is
            // ignored.
            if (base.Version.Serial >= 19)
            {
                return;
            }
            // Only the first matching entry is updated. If there is none, an error is logged.
            for (int i = 0; i < this.SaveInfos.Count; i++)
            {
                SaveInfo saveInfo = this.SaveInfos[i];
                if (saveInfo.IsAutoSave && !saveInfo.IsMultiplayer)
                {
                    saveInfo.IsInGame = value;
                    return;
                }
            }
            Diagnostics.LogError("Unable to find a solo auto save to set IsInGame flag!", new object[0]);
        }
    }

    /// <summary>
    /// Legacy write-only key. A non-empty value adds a single-player auto-save entry for the local
    /// player under that key.
    /// </summary>
    public string AutoSaveValidationKey
    {
        private get
        {
            Diagnostics.LogError("UserProfileData.AutoSaveValidationKey shouldn't be accessed!", new object[0]);
            return null;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                Diagnostics.LogWarning("Converting UserProfileData.AutoSaveValidationKey to auto save!", new object[0]);
                GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
                ulong[] playerIDs = new ulong[] { gameNetworkManager.GetLocalPlayerID() };
                string[] playerNames = new string[] { gameNetworkManager.GetPlayerName(playerIDs[0]) };
                // IsMultiplayer and IsInGame keep their default false, which is what the IsInGame
                // setter looks for.
                SaveInfo saveInfo = new SaveInfo()
                {
                    PlayerIDs = playerIDs,
                    PlayerNames = playerNames,
                    Key = value,
                    IsAutoSave = true
                };
                this.SaveInfos.Add(saveInfo);
            }
        }
    }

    /// <summary>
    /// Legacy write-only key. A non-empty value adds a single-player user-save entry for the local
    /// player under that key.
    /// </summary>
    public string UserSaveValidationKey
    {
        private get
        {
            Diagnostics.LogError("UserProfileData.UserSaveValidationKey shouldn't be accessed!", new object[0]);
            return null;
        }
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                Diagnostics.LogWarning("Converting UserProfileData.UserSaveValidationKey to user save!", new object[0]);
                GameNetworkManager gameNetworkManager = SingletonManager.Get<GameNetworkManager>(true);
                ulong[] playerIDs = new ulong[] { gameNetworkManager.GetLocalPlayerID() };
                string[] playerNames = new string[] { gameNetworkManager.GetPlayerName(playerIDs[0]) };
                SaveInfo saveInfo = new SaveInfo()
                {
                    PlayerIDs = playerIDs,
                    PlayerNames = playerNames,
                    Key = value
                };
                this.SaveInfos.Add(saveInfo);
            }
        }
    }

    /// <summary>
    /// Creates every list empty, so code reading the profile never finds a null list in a newly
    /// built object.
    /// </summary>
    public UserProfileData()
    {
        this.SaveInfos = new List<SaveInfo>();
        this.HeroesGameStats = new List<HeroGameStatsData>();
        this.LocalAchievementStats = new List<LocalStatData>();
        this.SeenAlbumPictures = new List<string>();
        this.HighscoresSP = new List<HighscoreData>();
        this.HighscoresMP = new List<HighscoreData>();
        this.StoryStepStats = new List<StoryStepSaveData>();
        this.BackstoriesUnlocked = new List<BackstoryData>();
    }

    /// <summary>
    /// Returns the multiplayer entries to offer for loading: every user save, plus auto saves
    /// flagged IsInGame.
    /// </summary>
    public List<SaveInfo> GetMPSaveKeys()
    {
        List<SaveInfo> saveInfos = new List<SaveInfo>();
        for (int i = 0; i < this.SaveInfos.Count; i++)
        {
            SaveInfo saveInfo = this.SaveInfos[i];
            // The same as IsMultiplayer && (!IsAutoSave || IsInGame).
            if (saveInfo.IsMultiplayer && (!saveInfo.IsAutoSave || saveInfo.IsAutoSave && saveInfo.IsInGame))
            {
                saveInfos.Add(saveInfo);
            }
        }
        return saveInfos;
    }

    /// <summary>
    /// Returns the first entry with the same mode, the same kind, the same number of players, and
    /// containing every requested ID. Order does not matter, so {A, B} matches a request for {B,
    /// A}.
    /// </summary>
    public SaveInfo GetSaveInfo(ulong[] playerIDs, bool multiplayer, bool autoSave)
    {
        bool hasMissingPlayer;
        List<ulong> savePlayerIDs = new List<ulong>();
        for (int i = 0; i < this.SaveInfos.Count; i++)
        {
            SaveInfo saveInfo = this.SaveInfos[i];
            // A length mismatch skips the entry, so a two-player save never matches a one-player
            // request.
            if (saveInfo.IsMultiplayer != multiplayer || saveInfo.IsAutoSave != autoSave || (int)saveInfo.PlayerIDs.Length != (int)playerIDs.Length)
            {
                continue;
            }
            savePlayerIDs.Clear();
            // Copies the entry's IDs into a reusable list so Contains can be used; the list is
            // cleared for each entry.
            savePlayerIDs.AddRange((IEnumerable<ulong>)saveInfo.PlayerIDs);
            hasMissingPlayer = false;
            int playerIndex = 0;
            // Stops at the first requested ID the entry lacks. Only containment is checked, so a
            // request for {A, A} would also match {A, B}.
            while (playerIndex < (int)playerIDs.Length)
            {
                if (savePlayerIDs.Contains(playerIDs[playerIndex]))
                {
                    playerIndex++;
                }
                else
                {
                    hasMissingPlayer = true;
                    break;
                }
            }
            if (!hasMissingPlayer)
            {
                return saveInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first entry with this key, whatever its mode or kind, or null if none matches.
    /// </summary>
    public SaveInfo GetSaveInfo(string key)
    {
        for (int i = 0; i < this.SaveInfos.Count; i++)
        {
            SaveInfo saveInfo = this.SaveInfos[i];
            if (saveInfo.Key == key)
            {
                return saveInfo;
            }
        }
        return null;
    }
}
