/*
 * Tracks blueprint progress in three per-category collections: the single blueprint currently
 * offered for research, the researched blueprints waiting to be unlocked, and the unlocked
 * blueprints. A blueprint moves through them in order: CanResearchBluePrint checks that it is the
 * offered one and that the player can afford it, ResearchBluePrint records it, and UnlockBluePrint
 * moves it into the unlocked list, replacing any other level of the same module. New offers are
 * picked only on the server or in single player, from a weighted pool built out of the blueprint
 * database. Each pick is sent by RPC to every peer, and each peer stores it in
 * researchableBPByCategory. A research reset goes from the requesting peer to the server, then
 * back out to all peers.
 */
using UnityEngine;

using System.Collections.Generic;

using System;

using System.Xml.Serialization;


using Cyrotor;
using GameUI.Scripts;



public partial class Dungeon : SimMonoBehaviour

{

    public static readonly string ForbiddenFromClients = "Save_ForbiddenFromClients";

    public static readonly string ForbiddenDuringEvent = "Save_ForbiddenDuringEvent";



    /// <summary>
    /// At most one offered blueprint per category. It is written by RPC_SetResearchableBPByCategory
    /// or SetResearchableBluePrintsFromSave. When a category has no key, nothing is offered for it.
    /// </summary>
    Dictionary<ModuleCategory, BluePrintConfig> researchableBPByCategory = new Dictionary<ModuleCategory, BluePrintConfig>();

    /// <summary>
    /// Blueprints that have been researched but not yet unlocked. ResearchBluePrint adds to these
    /// lists. UnlockBluePrint (when checkIfResearched is true) and CancelBluePrintResearch take
    /// blueprints out of them.
    /// </summary>
    Dictionary<ModuleCategory, List<BluePrintConfig>> researchedBPsByCategory = new Dictionary<ModuleCategory, List<BluePrintConfig>>();

    /// <summary>
    /// Unlocked blueprints. UnlockBluePrint removes any entry with the same ModuleName before
    /// adding, so entries added through it hold one level per module.
    /// </summary>
    Dictionary<ModuleCategory, List<BluePrintConfig>> unlockedBPsByCategory = new Dictionary<ModuleCategory, List<BluePrintConfig>>();

    /// <summary>
    /// Holds module names, not blueprint names. UnlockBluePrint removes the unlocked module's name
    /// from it.
    /// </summary>
    List<string> lockedBluePrints = new List<string>();



    [SerializeField]

    float mobSpawnInterval;

    DynamicRoomEventConfig[] forcedPositiveEvents;

    RoomDefenseSpot[] _defenseSpots;

    List<Vector3> _spawnPositions;

    Dictionary<StaticString, int> _spawnedMobCountPerClass;

    Cyrotor.Unity.Framework.IDatabase<MobClassConfig> _mobClassCfgDB;

    List<SelectedMob> _elligibleMobsPool;

    List<Vector3> _spawnPositionsPool;

    Dictionary<StaticString, int> _mobClassCountInRoom;

    MobClassConfig _mobClassConfig;

    bool isSpawningMobs;

    public bool EnableGameMenuOrCloseTopMenuControl = true;

    readonly StaticString registryTutorialAlreadyDisplayedKey = (StaticString)"Settings/Misc/TutorialAlreadyDisplayed";

    [SerializeField]

    Transform staticContainer;

    [SerializeField]

    Transform dynamicContainer;

    [SerializeField]

    Vector3 containerScale;

    [SerializeField]

    Vector3 tileSize;

    [SerializeField]

    GameObject mobPfb;

    [SerializeField]

    GameObject heroPfb;

    [SerializeField]

    GameObject npcPfb;

    [SerializeField]

    GameObject dustLootPfb;

    [SerializeField]

    float fidsIncomeDelay;

    [SerializeField]

    float dungeonEventDelay;

    [SerializeField]

    float powerPulsePeriod;

    [SerializeField]

    int maxPowerPulseVFXCount;

    [SerializeField]

    GameObject powerPulseDefaultVFXPfb;

    [SerializeField]

    GameObject powerPulseAlternativeVFXPfb;

    [SerializeField]

    GameObject powerPulseMinorModuleAlternativeVFXPfb;

    [SerializeField]

    GameObject powerPulseMajorModuleAlternativeVFXPfb;

    [SerializeField]

    ItemConfig.ItemConfigPrefab[] itemsPfb;

    [SerializeField]

    NPCConfig.NPCConfigPrefab[] npcsPfb;

    [SerializeField]

    float gameOverToMainMenuDelay;

    [SerializeField]

    GameObject offscreenMarkerPfb;

    [SerializeField]

    OffscreenMarker.OffscreenMarkerData exitOffscreenMarkerData;

    [SerializeField]

    Animation ambiantLightCrystalPhaseAnim;

    [SerializeField]

    float vistoryScreenDisplayDelay;

    [SerializeField]

    float gameOverScreenDisplayDelay;

    [SerializeField]

    float gameStartTutorialDelay;

    [SerializeField]

    float heroDialogueDuration;

    [SerializeField]

    float mpHeartbeatPeriod;

    bool isContainerScaled;

    List<Room> dustPoweredRooms = new List<Room>();

    /// <summary>
    /// UpdateResearchingBPSimDesc scans this list to see whether any Artifact is still researching.
    /// </summary>
    List<Room> openedRooms = new List<Room>();

    float totalDustLootAmount;

    IGameEventService gameEventManager;

    Cyrotor.Unity.Audio.IAudioEventService audioEventManager;

    Cyrotor.Unity.Audio.LayeredEvent musicCrystalQuest;

    FMOD.Event tilesetAmbianceSFX;

    bool shouldPlayEndTurnSFX;

    List<StaticString> discoverableHeroPool;

    int eventTriggeringCount;

    GameNetworkManager gameNetManager;

    bool spawnExitWaves;

    DLCController steamDLCController;

    ulong hostPlayerID;

    Cyrotor.Unity.Gui.GuiElement cachedGUIElement;

    Cyrotor.Unity.Gui.IGuiService guiService;

    IGameCameraService gameCameraManager;

    IGameResolutionService gameResolutionManager;

    IGameControlService gameControlManager;

    IInputService inputManager;

    SelectableManager selectableManager;

    MainGameScreen mainGameScreen;

    GameMenuPanel gameMenuPanel;

    EndLevelPanel endLevelPanel;

    GameOverPanel gameOverPanel;

    VictoryPanel victoryPanel;

    HeroPanel heroPanel;

    ConstructionPanel constructionPanel;

    CameraDragSupport cameraDragSupport;

    RequesterPanel requesterPanel;

    ChatPanelInGame chatPanelInGame;

    AchievementManagerDOTE achievementManager;

    GameConfig gameConfig;

    Lift lift;

    float nextHeartbeatTime;

    Dictionary<int, Control> selectHeroControlByIndex = new Dictionary<int, Control>();

    DungeonGenerationParams generationParams;

    bool victory;

    GameSaveData userSaveData;

    DungeonGenerationSaveData autoSaveData;

    GameObject powerPulseVFXPfb;

    List<SpriteAnimationRuntime2> powerablePropsWaiting = new List<SpriteAnimationRuntime2>();

    Vector3 previousPoweredPropPosition = Vector3.zero;

    static DungeonGenerationParams nextDungeonGenerationParams;



    /// <summary>
    /// Incremented on every peer by RPC_DoResearchesReset, so it counts resets that were applied,
    /// not reset requests.
    /// </summary>
    public int ResetResearchesCount

    {

        get;

        private set;

    }



    public event RoomPoweredEventHandler OnRoomPowered;



    public event CrystalStateChangedEventHandler OnCrystalStateChanged;



    // ------------------------- Unlocked BluePrints -------------------------



    public List<BluePrintConfig> GetCategoryUnlockedBluePrints(ModuleCategory moduleCategory)

    {

        // Creates an empty list the first time a category is asked for, so callers never get null.
        // The stored list itself is returned, so changes a caller makes to it change the dungeon's
        // state.
        if (!unlockedBPsByCategory.ContainsKey(moduleCategory))

        {

            unlockedBPsByCategory.Add(moduleCategory, new List<BluePrintConfig>());

        }



        // Sorts by Name in place on every call, which also reorders the stored list.
        unlockedBPsByCategory[moduleCategory].Sort(delegate(BluePrintConfig bpConfig1, BluePrintConfig bpConfig2)

        {

            return bpConfig1.Name.CompareTo(bpConfig2.Name);

        });



        return unlockedBPsByCategory[moduleCategory];

    }



    /// <summary>
    /// Goes through GetCategoryUnlockedBluePrints, so it can create an empty entry and re-sort the
    /// list as a side effect. It returns the first unlocked blueprint whose ModuleName matches, or
    /// null when there is none.
    /// </summary>
    public BluePrintConfig GetModuleUnlockedBluePrint(ModuleCategory moduleCategory, StaticString moduleName)

    {

        List<BluePrintConfig> categoryUnlockedBPs = GetCategoryUnlockedBluePrints(moduleCategory);



        for (int i = 0; i < categoryUnlockedBPs.Count; i++)

        {

            if (categoryUnlockedBPs[i].ModuleName == moduleName)

            {

                return categoryUnlockedBPs[i];

            }

        }



        return null;

    }



    // ------------------------- BluePrint Research -------------------------



    public BluePrintConfig[] GetResearchableBPs()

    {

        List<BluePrintConfig> researchableBPs = new List<BluePrintConfig>();



        // The keys are copied into an array and sorted by enum order, so the result comes out in
        // category order whatever order the dictionary enumerates in.
        ModuleCategory[] moduleCategories = new ModuleCategory[researchableBPByCategory.Count];

        int moduleCategoryIndex = 0;

        foreach (ModuleCategory moduleCategory in researchableBPByCategory.Keys)

        {

            moduleCategories[moduleCategoryIndex++] = moduleCategory;

        }

        Array.Sort(moduleCategories, delegate(ModuleCategory cat1, ModuleCategory cat2)

        {

            return cat1.CompareTo(cat2);

        });



        foreach (ModuleCategory moduleCategory in moduleCategories)

        {

            BluePrintConfig bpConfig = researchableBPByCategory[moduleCategory];



            // Categories whose stored value is null add nothing to the result.
            if (bpConfig != null )

            {

                researchableBPs.Add(bpConfig);

            }

        }



        return researchableBPs.ToArray();

    }



    /// <summary>
    /// The checks run in order and the first one that fails returns false. Passing
    /// checkIsResearchable false skips both the offer check and the open-door check. Only the door
    /// and science failures queue an error notification, and only when displayErrors is true.
    /// </summary>
    public bool CanResearchBluePrint(BluePrintConfig bpConfig, bool checkIsResearchable = true, bool consumeScience = true, bool displayErrors = false)

    {

        // check for BP availability

        if (checkIsResearchable == true)

        {

            // The blueprint must match the one currently offered for its category; another level
            // of the same module does not pass.
            if (!researchableBPByCategory.ContainsKey(bpConfig.ModuleCategory) || researchableBPByCategory[bpConfig.ModuleCategory] != bpConfig)

            {

                Diagnostics.Log("Unable to research " + bpConfig.Name + " BP: it is not researchable!");

                return false;

            }

        }



        // check if research would make the game unfinishable

        if (checkIsResearchable && Door.OpenableDoors.Count < 1)

        {

            Diagnostics.Log("Unable to research " + bpConfig.Name + " BP: no more openable door!");

            if (displayErrors == true) {

                EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_BPResearchFailNoRemainingDoor"));

            }

            return false;

        }



        // check science avalability

        if (consumeScience == true && Player.LocalPlayer.ScienceStock < bpConfig.ResearchScienceCost)

        {

            // The stock is only compared against the cost here and nothing is deducted;
            // consumeScience only turns this check on.
            Diagnostics.Log("Unable to research " + bpConfig.Name + " BP: not enough science!");

            if (displayErrors == true) {

                EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_BPResearchFailResources"));

            }

            return false;

        }



        return true;

    }



    /// <summary>
    /// Performs no checks, so CanResearchBluePrint is the only gate. A second call with the same
    /// blueprint adds it to the list again.
    /// </summary>
    public void ResearchBluePrint(BluePrintConfig bpConfig)

    {

        if (!researchedBPsByCategory.ContainsKey(bpConfig.ModuleCategory))

        {

            researchedBPsByCategory.Add(bpConfig.ModuleCategory, new List<BluePrintConfig>());

        }

        researchedBPsByCategory[bpConfig.ModuleCategory].Add(bpConfig);

    }



    public void UnlockStartBluePrint(StaticString bpName)

    {

        // Skips the research check, the notification and the re-pick of offers, so start
        // blueprints can be placed straight into the unlocked lists.
        UnlockBluePrint(bpName, checkIfResearched: false, triggerNotification: false, pickNewResearchables: false);

    }



    public void UnlockBluePrintForSaveRestore(StaticString bpName)

    {

        // Does the same unlock as UnlockStartBluePrint; restoring from a save must not notify or
        // draw new offers.
        UnlockBluePrint(bpName, checkIfResearched: false, triggerNotification: false, pickNewResearchables: false);

    }



    public void UnlockBluePrint(StaticString bpName, bool checkIfResearched = true, bool triggerNotification = true, bool pickNewResearchables = true)

    {

        // Resolves the name through the blueprint database. An unknown name is logged and nothing
        // changes.
        BluePrintConfig bpConfig = Cyrotor.Unity.Framework.Databases.GetDatabase<BluePrintConfig>(false).GetValue(bpName);

        if (bpConfig == null)

        {

            Diagnostics.LogError("Dungeon.UnlockBluePrint: " + bpName + " BP couldn't be found!");

            return;

        }

        UnlockBluePrint(bpConfig, checkIfResearched, triggerNotification, pickNewResearchables);

    }



    public void UnlockBluePrint(BluePrintConfig bpConfig, bool checkIfResearched = true, bool triggerNotification = true, bool pickNewResearchables = true)

    {

        if (checkIfResearched == true)

        {

            // When checkIfResearched is true, the blueprint must already be in its category's
            // researched list, or the call logs an error and returns.
            if (!researchedBPsByCategory.ContainsKey(bpConfig.ModuleCategory) || !researchedBPsByCategory[bpConfig.ModuleCategory].Contains(bpConfig))

            {

                Diagnostics.LogError("Unable to unlock " + bpConfig.Name + " BP: it was not researched!");

                return;

            }

        }



        if (!unlockedBPsByCategory.ContainsKey(bpConfig.ModuleCategory))

        {

            unlockedBPsByCategory.Add(bpConfig.ModuleCategory, new List<BluePrintConfig>());

        }



        // Remove any other unlocked BP of same module.

        for (int i = 0; i < unlockedBPsByCategory[bpConfig.ModuleCategory].Count; i++)

        {

            if (unlockedBPsByCategory[bpConfig.ModuleCategory][i].ModuleName == bpConfig.ModuleName)

            {

                // RemoveAt(i--) steps the index back so the element that slides into slot i is
                // still checked. Example: with [A1, B1], unlocking A2 removes A1 at i=0, i goes to
                // -1 and then to 0, and B1 is still tested.
                unlockedBPsByCategory[bpConfig.ModuleCategory].RemoveAt(i--);

            }

        }



        if (checkIfResearched == true)

        {

            // Takes the blueprint out of the researched list only on the checked path. When
            // checkIfResearched is false, the researched lists are left untouched.
            researchedBPsByCategory[bpConfig.ModuleCategory].Remove(bpConfig);



        }

        unlockedBPsByCategory[bpConfig.ModuleCategory].Add(bpConfig);



        // Apply any BP already unlocked for the newly unlocked module

        if (bpConfig.ModuleLevel > 1)

        {

            // Only upgrades (level above 1) call Module.UpdateBPModulesLevel.
            Module.UpdateBPModulesLevel(bpConfig);

        }



        // Send module unlocked notification

        if (triggerNotification == true)

        {

            string moduleName = (string)bpConfig.Name;

            // Falls back to the raw blueprint Name when no GUI element matches. cachedGUIElement
            // is a shared field that this lookup overwrites.
            if (guiService.GuiPanelHelper.TryGetGuiElement(bpConfig.Name, out cachedGUIElement))

            {

                moduleName = AgeLocalizer.Instance.LocalizeString(cachedGUIElement.Title);

            }



            // Level 1 produces the new-module message; any higher level produces the upgrade
            // message.
            if (bpConfig.ModuleLevel == 1)

            {

                EnqueueNotification(AgeLocalizer.Instance.LocalizeString("%Notification_NewModuleUnlocked").Replace("$BPName", moduleName), null, bpConfig.Name, false, bpConfig.Name);

            }

            else

            {

                EnqueueNotification(AgeLocalizer.Instance.LocalizeString("%Notification_ModuleUpgradeUnlocked").Replace("$BPName", moduleName), null, bpConfig.Name, false, bpConfig.Name);

            }

        }



        // Pick a new random BP for this module category

        if (pickNewResearchables && gameNetManager.IsServerOrSinglePlayer())

        {

            // A new offer is drawn only when the category has none (no key, or a null value), and
            // only on the server or in single player.
            if (!researchableBPByCategory.ContainsKey(bpConfig.ModuleCategory) || researchableBPByCategory[bpConfig.ModuleCategory] == null)

            {

                PickResearchableBluePrintsForCategory(bpConfig.ModuleCategory);

            }

        }



        // Unlock achievements

        if (bpConfig.ModuleCategory != ModuleCategory.SpecialModule)

        {

            try

            {

                // The statistic names are built from the upper-cased module name plus a suffix. An
                // ArgumentException raised while converting the name to a StatisticName is logged
                // instead of propagating, and the unlock is kept.
                achievementManager.SetStatisticValue(Extensions.ToEnum<StatisticName>(bpConfig.ModuleName.ToUpper() + "_LEVEL"), bpConfig.ModuleLevel, false);

                achievementManager.SetStatisticValue(Extensions.ToEnum<StatisticName>(bpConfig.ModuleName.ToUpper() + "_BEST_LEVEL"), bpConfig.ModuleLevel, false);

            }

            catch (ArgumentException ae)

            {

                Diagnostics.LogError("Missing module stat: " + ae.Message);

            }

        }



        if (lockedBluePrints != null)

            lockedBluePrints.Remove(bpConfig.ModuleName);

    }



    public void CancelBluePrintResearch(BluePrintConfig bpConfig)

    {

        // Cancelling a blueprint that is not in the researched list logs an error and changes
        // nothing.
        if (!researchedBPsByCategory.ContainsKey(bpConfig.ModuleCategory) || !researchedBPsByCategory[bpConfig.ModuleCategory].Contains(bpConfig))

        {

            Diagnostics.LogError("Unable to cancel " + bpConfig.Name + " BP research: it is not currently researched!");

            return;

        }



        researchedBPsByCategory[bpConfig.ModuleCategory].Remove(bpConfig);



        // Pick a new BP for the category, as this research cannot be completed

        if (gameNetManager.IsServerOrSinglePlayer())

        {

            // Redraws the offers for every category, not just the cancelled blueprint's category.
            PickResearchableBluePrintsForAllCategories();

        }

    }



    void SetResearchableBluePrintsFromSave(BluePrintSaveData[] researchableBluePrints)

    {

        // Replaces the dictionary rather than merging into it. Dictionary.Add throws if two saved
        // entries resolve to the same category.
        researchableBPByCategory = new Dictionary<ModuleCategory, BluePrintConfig>();



        Cyrotor.Unity.Framework.IDatabase<BluePrintConfig> bpDB = Cyrotor.Unity.Framework.Databases.GetDatabase<BluePrintConfig>(false);



        foreach (BluePrintSaveData bluePrintSaveData in researchableBluePrints)

        {

            BluePrintConfig bpConfig = bpDB.GetValue(bluePrintSaveData.BluePrintName);

            researchableBPByCategory.Add(bpConfig.ModuleCategory, bpConfig);

        }

    }



    // NetSynced to all clients, only called on server

    public void PickResearchableBluePrintsForAllCategories()

    {

        // specificCategory is not read when onlyOneCategory is false, so the value passed here has
        // no effect.
        this.PickResearchableBluePrints(onlyOneCategory: false, specificCategory: ModuleCategory.MajorModule);

    }



    public void PickResearchableBluePrintsForCategory(ModuleCategory singleModuleCategory)

    {

        this.PickResearchableBluePrints(onlyOneCategory: true, specificCategory: singleModuleCategory);

    }

    void PickResearchableBluePrints(bool onlyOneCategory, ModuleCategory specificCategory)

    {

        // Picking happens only on the server or in single player; any other caller is logged and
        // returns. Peers receive the result through RPC_SetResearchableBPByCategory.
        if (!gameNetManager.IsServerOrSinglePlayer())

        {

            Diagnostics.LogError("Dungeon.PickResearchableBluePrints should only be called on server!");

            return;

        }



        // Builds one pool list per category in which each candidate appears weight times, so
        // GetRandom on the list favours the heavier entries. Example: a new blueprint with weight
        // 3 and an upgrade with weight 1 give [N, N, N, U], so N fills three of the four slots.
        Dictionary<ModuleCategory, List<BluePrintConfig>> bpsByCategoryCache = new Dictionary<ModuleCategory, List<BluePrintConfig>>();

        foreach (BluePrintConfig bpConfig in Cyrotor.Unity.Framework.Databases.GetDatabase<BluePrintConfig>(false).GetValues())

        {

            if (onlyOneCategory && bpConfig.ModuleCategory != specificCategory)

            {

                continue;

            }



            // Special modules are never offered through this random pick.
            if (bpConfig.ModuleCategory == ModuleCategory.SpecialModule)

            {

                continue;

            }



            bool bpUnavailable = false;

            // Drops blueprints whose Name is listed in the ship config's
            // FilteredUnavailableBluePrints.
            for (int i = 0; i < this.ShipConfig.FilteredUnavailableBluePrints.Length; i++)

            {

                if (this.ShipConfig.FilteredUnavailableBluePrints[i] == bpConfig.Name)

                {

                    bpUnavailable = true;

                    break;

                }

            }



            if (bpUnavailable)

            {

                continue;

            }



            // This exact blueprint is already unlocked, so it is skipped.
            if (unlockedBPsByCategory.ContainsKey(bpConfig.ModuleCategory) && unlockedBPsByCategory[bpConfig.ModuleCategory].Contains(bpConfig))

            {

                continue;

            }



            // Skips the blueprint when any level of the same module is already researched and
            // waiting to be unlocked.
            if (researchedBPsByCategory.ContainsKey(bpConfig.ModuleCategory))

            {

                bool alreadyResearched = false;

                for (int i = 0; i < researchedBPsByCategory[bpConfig.ModuleCategory].Count; i++)

                {

                    if (researchedBPsByCategory[bpConfig.ModuleCategory][i].ModuleName == bpConfig.ModuleName)

                    {

                        alreadyResearched = true;

                        break;

                    }

                }

                if (alreadyResearched)

                {

                    continue;

                }

            }



            int weight;

            // An upgrade is a candidate only when a lower level of the same module is unlocked.
            // With level 2 unlocked, level 3 gets LvlPlus1BluePrintWeight. With only level 1
            // unlocked, it gets LvlPlus2BluePrintWeight. With neither, it is skipped.
            if (bpConfig.ModuleLevel > 1)

            {

                if (!unlockedBPsByCategory.ContainsKey(bpConfig.ModuleCategory))

                {

                    continue;

                }



                bool lvlPlus1 = false;

                bool lvlPlus2 = false;

                for (int i = 0; i < unlockedBPsByCategory[bpConfig.ModuleCategory].Count; i++)

                {

                    if (unlockedBPsByCategory[bpConfig.ModuleCategory][i].ModuleName == bpConfig.ModuleName)

                    {

                        // A level-minus-one match wins at once and breaks the loop. A
                        // level-minus-two match keeps scanning in case a closer level appears
                        // later in the list.
                        if (unlockedBPsByCategory[bpConfig.ModuleCategory][i].ModuleLevel == bpConfig.ModuleLevel - 1)

                        {

                            lvlPlus1 = true;

                            break;

                        }

                        else if (unlockedBPsByCategory[bpConfig.ModuleCategory][i].ModuleLevel == bpConfig.ModuleLevel - 2)

                        {

                            lvlPlus2 = true;

                        }

                    }

                }

                if (lvlPlus1)

                {

                    weight = gameConfig.LvlPlus1BluePrintWeight;

                }

                else if (lvlPlus2)

                {

                    weight = gameConfig.LvlPlus2BluePrintWeight;

                }

                else

                {

                    continue;

                }

            }

            else

            {

                // A level-1 blueprint is skipped once any higher level of its module is unlocked.
                // Otherwise it gets NewBluePrintWeight.
                if (unlockedBPsByCategory.ContainsKey(bpConfig.ModuleCategory))

                {

                    bool higherBPUnlocked = false;

                    for (int i = 0; i < unlockedBPsByCategory[bpConfig.ModuleCategory].Count; i++)

                    {

                        if (unlockedBPsByCategory[bpConfig.ModuleCategory][i].ModuleName == bpConfig.ModuleName && unlockedBPsByCategory[bpConfig.ModuleCategory][i].ModuleLevel > 1)

                        {

                            higherBPUnlocked = true;

                            break;

                        }

                    }

                    if (higherBPUnlocked)

                    {

                        continue;

                    }

                }

                weight = gameConfig.NewBluePrintWeight;

            }



            if (!bpsByCategoryCache.ContainsKey(bpConfig.ModuleCategory))

            {

                bpsByCategoryCache.Add(bpConfig.ModuleCategory, new List<BluePrintConfig>());

            }

            // The blueprint is added weight times; a weight of zero or less adds no copies.
            for (int i = 0; i < weight; i++)

            {

                bpsByCategoryCache[bpConfig.ModuleCategory].Add(bpConfig);

            }

        }



        // Every enum value is visited, including SpecialModule, which never gets a pool entry.
        // Categories without candidates are therefore sent null, which clears their old offer on
        // every peer.
        foreach (ModuleCategory moduleCategory in GenericUtilities.GetEnumValues<ModuleCategory>())

        {

            if (onlyOneCategory && moduleCategory != specificCategory)

            {

                continue;

            }



            StaticString bpConfigName;

            if (bpsByCategoryCache.ContainsKey(moduleCategory))

            {

                // One random entry of the weighted pool becomes the offer for this category.
                bpConfigName = bpsByCategoryCache[moduleCategory].GetRandom().Name;

            }

            else

            {

                // No more available BluePrint for this module: reset currently picked one

                bpConfigName = null;

            }



            // Submit this module category BP option to all clients

            NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_SetResearchableBPByCategory, moduleCategory, bpConfigName);

        }



        // Runs after the offers have been sent, so the researching descriptor is re-checked at the
        // end of every pick.
        UpdateResearchingBPSimDesc();

    }



    /// <summary>
    /// A null name removes the category's offer. Any other name is looked up in the database and
    /// then stored, either overwriting the old entry or adding a new one.
    /// </summary>
    void RPC_SetResearchableBPByCategory(ModuleCategory moduleCategory, StaticString bpConfigName)

    {

        BluePrintConfig bpConfig = null;

        if (bpConfigName != null)

        {

            bpConfig = Cyrotor.Unity.Framework.Databases.GetDatabase<BluePrintConfig>(false).GetValue(bpConfigName);

            if (researchableBPByCategory.ContainsKey(moduleCategory))

            {

                researchableBPByCategory[moduleCategory] = bpConfig;

            }

            else

            {

                researchableBPByCategory.Add(moduleCategory, bpConfig);

            }

        }

        else if (researchableBPByCategory.ContainsKey(moduleCategory))

        {

            researchableBPByCategory.Remove(moduleCategory);

        }

    }

	

	public void ResetResearches()

	{

		// The reset is only requested here; the server does the actual pick.
		this.NetSyncElement.SendRPCToServer(SingletonRPC.Dungeon_RequestResearchesReset);

	}

	

	void RPC_RequestResearchesReset()

	{

		// The new offers are picked and their RPCs are sent before the reset broadcast goes out.
		this.PickResearchableBluePrintsForAllCategories();

		this.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoResearchesReset);

	}

	

	void RPC_DoResearchesReset()

	{

		// Runs on every peer. The research panel is refreshed only when it is visible.
		this.ResetResearchesCount++;

		ResearchPanel researchPanel = SingletonManager.Get<ResearchPanel>(true);

		if (researchPanel.IsVisible)

		{

			researchPanel.RefreshContent();

		}

	}

    /// <summary>
    /// Does anything only while ResearchingBP is above zero. It then removes the dungeon's
    /// researching descriptor once no opened room has an Artifact major module with a non-null
    /// ResearchedBP.
    /// </summary>
    public void UpdateResearchingBPSimDesc()

    {

        // Clear Artifact sim desc if there is no more BP under research

        if (GetSimPropertyValue(SimulationProperties.ResearchingBP) > 0)

        {

            bool artifactResearchingBP = false;

            for (int i = 0; i < openedRooms.Count; i++)

            {

                // The is-check guards the cast, so rooms whose major module is some other module
                // type are skipped.
                if (openedRooms[i].MajorModule != null && openedRooms[i].MajorModule is Artifact && (openedRooms[i].MajorModule as Artifact).ResearchedBP != null)

                {

                    artifactResearchingBP = true;

                    break;

                }

            }

            if (!artifactResearchingBP)

            {

                RemoveSimDescriptor(SimulationProperties.SimDescDungeonResearchingBP, true);

            }

        }

    }



    public Dictionary<RoomEvent, int> DynamicRoomEventCounts

    {

        get;

        private set;

    }

}
