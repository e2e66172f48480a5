using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Audio;
using System.Linq;
using UnityEngine;


/// <summary>
/// All universes come with two sets of artifacts that can be discovered by playing !\o/
/// They are like special modules (but have no slot), and can be researched.
/// </summary>

public class Artifact : SpecialMajorModule
{
    public ulong ResearchPlayerID { get; private set; }
    public BluePrintConfig ResearchedBP { get; private set; }
    public int ResearchStartTurn { get; private set; }

    [SerializeField]
    private GameObject endlessDayVFXPfb;

    public override void Init(ulong ownerPlayerID, BluePrintConfig bpConfig, Room parentRoom, ModuleSlot slot, float buildDuration, bool playAppearanceAnimations = true, bool instantBuild = false, bool restoration = false, bool checkOwnershipForBuildComplete = true)
    {
        base.Init(ownerPlayerID, bpConfig, parentRoom, slot, buildDuration, playAppearanceAnimations, instantBuild, restoration, checkOwnershipForBuildComplete);

        this.attackTargetCpnt.SetActive(false);

        PrivateGameConfigManager pgcMgr = SingletonManager.Get<PrivateGameConfigManager>();
        if (pgcMgr.IsCommunityEventActive(CommunityEvent.EndlessDay))
        {
            GameObject endlessDayVFXInstance = (GameObject)Instantiate(this.endlessDayVFXPfb, this.transform.position, Quaternion.identity);
            endlessDayVFXInstance.transform.SetParent(this.transform);
            endlessDayVFXInstance.transform.localScale = Vector3.one;
        }
    }

    #region MainPanels
        
    public override void Interact(Hero interactingHero)
    {
        if (this.ResearchedBP != null)
        {
            this.DisplayResearchingPanel();
        }
        else
        {
            this.DisplayResearchPanel();
        }
    }

    #endregion

    #region Research BPs

    public void ResearchBluePrintForSaveRestore(BluePrintConfig bpConfig, int researchStartTurn)
    {
        this.ResearchBluePrint(bpConfig, researchStartTurn, checkIsResearchable: false, consumeScience: false, pickResearchableBluePrints: false);
    }

    /// <summary>
    /// This method asks to start research of a given BP using local player FIS.
    /// If process is successful, the RPC to start research will be send to all clients from server.
    /// </summary>
    /// <param name="bpConfig"></param>
    /// <returns>Output True until server received research request (does not guaranty that process will be successful on server). False if call is invalid.</returns>
    public bool ResearchBluePrintByPlayer(BluePrintConfig bpConfig)
    {
        return this.ResearchBluePrint(bpConfig);
    }

    /// <summary>
    /// This method allow to test if Artifact can research a given BP.
    /// Error logs are filtered by displayErrors argument and not the method called to allow to test stuff before launching really researchs.
    /// </summary>
    /// <param name="bpConfig"></param>
    /// <param name="displayErrors"></param>
    /// <returns>True if requirements are OK. False otherwise (with error displaying if requested).</returns>
    private bool CanResearchBluePrint(BluePrintConfig bpConfig, int researchStartTurn = -1, bool checkIsResearchable = true, bool consumeScience = true, bool displayErrors = false)
    {
        if (!HealthCpnt.IsAlive())
        {
            Diagnostics.LogError("Cannot research {0} BP: artifact has been destroyed!", bpConfig.Name);
            return false;
        }

        if (ResearchedBP != null)
        {
            Diagnostics.LogError("Cannot research {0} BP: artifact already researching!", bpConfig.Name);
            return false;
        }

        if (!dungeon.CanResearchBluePrint(bpConfig, checkIsResearchable, consumeScience, displayErrors))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// This method actually launch research of a given BP.
    /// Internal use only (Save/Restore and BuyBluePrint Effect).
    /// If called from client, the method asks the server to start research (server will ask back to client and server to do the research).
    /// If called from server, the method ask to all clients to do the research.
    /// This considers that consume FIS request was done on server side.
    /// </summary>
    /// <param name="bpConfig"></param>
    /// <param name="consumeScience"></param>
    private bool ResearchBluePrint(BluePrintConfig bpConfig, int researchStartTurn = -1, bool checkIsResearchable = true, bool consumeScience = true, bool pickResearchableBluePrints = true)
    {
        // This part check requirements from client (potential buyer of the BP) with display of errors
        if (!this.CanResearchBluePrint(bpConfig, researchStartTurn, checkIsResearchable, consumeScience, displayErrors: true))
        {
            return false;
        }

        // Splitting Blue Prints
        bool consumeScienceOnServer = consumeScience;
        bool consumeScienceOnBuyer = false;
        // In multiplayer games, blue prints are splitted too.
        if (consumeScience && this.gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitFIS)
        {
            consumeScienceOnServer = false;
            consumeScienceOnBuyer = true;
        }
        
        bool checkResearchableBPOnServer = checkIsResearchable;
        bool pickResearchableBluePrintsOnServer = pickResearchableBluePrints;
        if (checkIsResearchable && this.gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitBluePrints)
        {
            checkResearchableBPOnServer = false;
            pickResearchableBluePrintsOnServer = false;
        }

        // On server we request to start research for the buyer.
        // This way we will avoid that two player as well start research of the same BP from when they see this BP as still researchable.
        this.NetSyncElement.SendRPCToServer(UniqueIDRPC.Artifact_RequestResearchBluePrint, bpConfig.Name, this.gameNetManager.GetLocalPlayerID(), researchStartTurn, checkResearchableBPOnServer, consumeScienceOnServer, consumeScienceOnBuyer, pickResearchableBluePrintsOnServer);

        return true;
    }

    /// <summary>
    /// This RPC args are "serialized and compressed" versions of CanResearchBluePrint and ResearchBluePrint arguments.
    /// This RPC never send back data to caller (server).
    /// </summary>
    /// <param name="bpConfigName"></param>
    /// <param name="checkIsResearchable"></param>
    private void RPC_RequestResearchBluePrint(StaticString bpConfigName, ulong researchPlayerID, int researchStartTurn, bool checkIsResearchable, bool consumeScienceOnServer, bool consumeScienceOnBuyer, bool pickResearchableBluePrints)
    {
        if (!this.gameNetManager.IsServerOrSinglePlayer())
        {
            Diagnostics.LogError("Artifact.RPC_RequestResearchBluePrint should only be called on server!");
            return;
        }

        BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>().GetValue(bpConfigName);

        // Checks if research requirements are OK (and do not show any error if it fails)
        if (!this.CanResearchBluePrint(bpConfig, researchStartTurn, checkIsResearchable, consumeScienceOnServer, displayErrors: false))
        {
            return;
        }

        if (consumeScienceOnServer
         && !(Player.LocalPlayer as Player).ConsumeScience(bpConfig.ResearchScienceCost))
        {
            Diagnostics.LogError("Unable to research {0} BP: not enough science!", bpConfig.Name);
            return;
        }

        // All requirements filled and FIS modified on server !
        // We send the request to all clients to apply it if they are allowed to receive it.
        this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Artifact_DoResearchBluePrint, bpConfig.Name, researchPlayerID, researchStartTurn, consumeScienceOnBuyer);

        if (pickResearchableBluePrints)
        {
            this.dungeon.PickResearchableBluePrintsForAllCategories();
        }
    }

    /// <summary>
    /// This RPC launches research of a bp on all clients.
    /// It use parameters that has been serialized and compressed in RPC_RequestResearchBluePrint.
    /// Avoiding a useless ResearchBluePrint calls cascade overhead.
    /// </summary>
    /// <param name="bpConfigName"></param>
    /// <param name="researchPlayerID"></param>
    /// <param name="consumeScienceOnBuyer"></param>
    private void RPC_DoResearchBluePrint(StaticString bpConfigName, ulong researchPlayerID, int researchStartTurn, bool consumeScienceOnBuyer)
    {
        this.DoResearchBluePrint(bpConfigName, researchPlayerID, researchStartTurn, consumeScienceOnBuyer);
    }

    /// <summary>
    /// This RPC launches research of a bp on all clients.
    /// It use parameters that has been serialized and compressed in RPC_RequestResearchBluePrint.
    /// Avoiding a useless ResearchBluePrint calls cascade overhead.
    /// </summary>
    /// <param name="bpConfigName"></param>
    /// <param name="researchPlayerID"></param>
    /// <param name="consumeScienceOnBuyer"></param>
    public void DoResearchBluePrint(StaticString bpConfigName,  ulong researchPlayerID, int researchStartTurn, bool consumeScienceOnBuyer)
    {
        BluePrintConfig bpConfig = Databases.GetDatabase<BluePrintConfig>().GetValue(bpConfigName);

        // If we are here, one must consume FIS locally.
        if (consumeScienceOnBuyer && researchPlayerID == this.gameNetManager.GetLocalPlayerID())
        {
            if (!(Player.LocalPlayer as Player).ConsumeScience(bpConfig.ResearchScienceCost))
            {
                Diagnostics.LogError("Unable to research {0} BP: not enough science!", bpConfig.Name);
                return;
            }
        }

        dungeon.ResearchBluePrint(bpConfig);
        
        this.ResearchedBP = bpConfig;
        this.ResearchPlayerID = researchPlayerID;
        this.ResearchStartTurn = researchStartTurn >= 0 ? researchStartTurn : this.dungeon.Turn;

        this.gameEventManager.OnDungeonTurnChanged += this.OnDungeonTurnChanged;
        this.gameEventManager.OnLastDoorOpened += this.OnLastDoorOpened;

        this.attackTargetCpnt.SetActive(true);

        this.UpdateDisplay();
        if (this.dungeon.GetSimPropertyValue(SimulationProperties.ResearchingBP) == 0.0f)
        {
            this.dungeon.AddSimDescriptor(SimulationProperties.SimDescDungeonResearchingBP);
        }
    }

    protected override void OnDeath(ulong attackerOwnerPlayerID)
    {
        base.OnDeath(attackerOwnerPlayerID);

        this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
        this.gameEventManager.OnLastDoorOpened -= this.OnLastDoorOpened;

        if (this.ResearchedBP != null)
        {
            this.dungeon.CancelBluePrintResearch(this.ResearchedBP);
        }
    }

    #endregion

    #region Panels Handling

    private void DisplayResearchPanel()
    {
        // Close symetrical panel
        SingletonManager.Get<ResearchingPanel>().Hide(instant: true);

        // Check that main panels are actually allowed to open
        IGameCameraService gameCameraSrv = Services.GetService<IGameCameraService>();
        if (gameCameraSrv.IsTacticalMapActive()
            || gameCameraSrv.IsSwitchingCamera)
        {
            return;
        }

        // Hide Heroes Panel and reset condition for InputScriptableObject compatibility
        IGameControlService gameControlSrv = Services.GetService<IGameControlService>() as IGameControlService;
        IInputService inputService = Services.GetService<IInputService>();
        if (inputService.CurrentControlScheme == ControlScheme.Controller)
        {

            if (!gameControlSrv.CanPauseGame())
            {
                if (SingletonManager.Get<HeroPanel>().IsVisible)
                {
                    gameControlSrv.SetHeroStatsPanelDisplay(false);
                    // Back to forbidden state
                    SingletonManager.Get<SelectableManager>().SetCategory(SelectionCategory.RoomForMove);
                }
            }
        }

        // Leaving build menu or module selection
        SelectionCategory currentCategory = SingletonManager.Get<SelectableManager>().CurrentCategory.Category;
        if (currentCategory == SelectionCategory.BuildMenu
            || currentCategory == SelectionCategory.RoomForBuild
            || currentCategory == SelectionCategory.Module)
        {
            SingletonManager.Get<SelectableManager>().SetCategory(SelectionCategory.RoomForMove);
        }

        ResearchPanel researchPanel = SingletonManager.Get<ResearchPanel>();
        researchPanel.Bind(this);
        researchPanel.RefreshContent();
        researchPanel.Show();
    }

    private void DisplayResearchingPanel()
    {
        // Close symetrical panel
        SingletonManager.Get<ResearchPanel>().Hide(instant: true);

        // Check that main panels are actually allowed to open
        IGameCameraService gameCameraSrv = Services.GetService<IGameCameraService>();
        if (gameCameraSrv.IsTacticalMapActive()
            || gameCameraSrv.IsSwitchingCamera)
        {
            return;
        }

        ResearchingPanel researchPanel = SingletonManager.Get<ResearchingPanel>();
        researchPanel.Bind(this);
        researchPanel.RefreshContent();
        researchPanel.Show();
    }

    #endregion

    #region Research Handling
    
    private void OnDungeonTurnChanged()
    {
        if (this.ResearchedBP == null)
        {
            Diagnostics.LogError("{0} > Artifact.OnDungeonTurnChanged: not researching!", this.name);
            this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
            this.gameEventManager.OnLastDoorOpened -= this.OnLastDoorOpened;
            return;
        }

        // Updating display for new remaining time
        this.UpdateDisplay();

        // Checking if research is completed
        int completionTurn = ResearchStartTurn + GameConfig.GetGameConfig().BluePrintResearchTurnCount;
        if (this.dungeon.Turn >= completionTurn)
        {
            this.OnResearchComplete();
        }
    }

    private void OnLastDoorOpened()
    {
        if (this.ResearchedBP == null)
        {
            Diagnostics.LogError("{0} > Artifact.OnLastDoorOpened: not researching!", this.name);
            this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
            this.gameEventManager.OnLastDoorOpened -= this.OnLastDoorOpened;
            return;
        }

        this.OnResearchComplete();
    }

    private void UpdateDisplay()
    {
        if (this.ResearchedBP == null)
        {
            this.faceSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + this.GetConfigName() + "/LVL1");
            this.SetVFXAndLights(null);
        }
        else
        {
            int completionTurn = this.ResearchStartTurn + GameConfig.GetGameConfig().BluePrintResearchTurnCount;
            int remainingTurns = completionTurn - this.dungeon.Turn;
            switch(remainingTurns)
            {
                case 1:
                    this.faceSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + this.GetConfigName() + "/LVL4");
                    this.SetVFXAndLights("_4");
                    break;
                case 2:
                    this.faceSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + this.GetConfigName() + "/LVL3");
                    this.SetVFXAndLights("_3");
                    break;
                case 3:
                    this.faceSpriteAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + this.GetConfigName() + "/LVL2");
                    this.SetVFXAndLights("_2");
                    break;
            }
        }
    }

    private void OnResearchComplete()
    {
        bool unlockLocalBluePrint = true;
        if (this.gameNetManager.IsMultiplayerSession() && MultiplayerConfig.SplitBluePrints)
        {
            unlockLocalBluePrint = (this.ResearchPlayerID == this.gameNetManager.GetLocalPlayerID());
        }

        if (unlockLocalBluePrint)
        {
            this.dungeon.UnlockBluePrint(this.ResearchedBP);
            Services.GetService<IAudioEventService>().Play2DEvent("Master/Jingles/ResearchComplete");
        }

        this.ResearchedBP = null;
        this.attackTargetCpnt.SetActive(false);

        this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
        this.gameEventManager.OnLastDoorOpened -= this.OnLastDoorOpened;

        this.UpdateDisplay();

        this.dungeon.UpdateResearchingBPSimDesc();
    }

    private void OnDestroy()
    {
        this.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
        this.gameEventManager.OnLastDoorOpened -= this.OnLastDoorOpened;
    }

    #endregion
}
