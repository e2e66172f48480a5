/*
 * Consumes local industry on activation, then plays the opening animation on every client; when it
 * ends, an outcome is rolled from the GameConfig weights. Food goes to the local player, a hero
 * spawns through a Dungeon RPC to all, and a toxic cloud goes through an RPC that marks the parent
 * room on every client. Any of these is followed by a broadcast removal of the capsule.
 * Interaction opens a panel only where the interacting hero is null or locally owned. The other
 * clients clear their interaction state.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameUI.Scripts;


/// <summary>
/// The CryoCapsule allow the player to get some resources by activating it from its parent room.
/// Possible outcomes are:
/// - receiving a new hero that spawns in the parent room
/// - receiving some food resource
/// - the parent room is filled with a toxic cloud
/// </summary>

public class CryoCapsule : ActivableSpecialMajorModule
{
    /// <summary>
    /// Possible outcomes of an activation, each paired with a GameConfig weight in
    /// OnOpenEndAnimEvent.
    /// </summary>
    private enum ActivationEvent
    {
        Food,
        Hero,
        ToxicCloud
    }

    /// <summary>
    /// Added to the capsule position to place the spawned hero.
    /// </summary>
    [SerializeField]
    private Vector3 spawnPosOffset;

    [SerializeField]
    private GameObject heroPfb;

    // Audio Events
    private IAudioEventService audioEventManager = null;

    [SerializeField]
    private ParticleSystem initVFX = null;

    [SerializeField]
    private ParticleSystem openVFX = null;

    public override void Init(ulong ownerPlayerID, BluePrintConfig bpConfig, Room parentRoom, ModuleSlot slot, float buildDuration, bool playAppearanceAnimations = true, bool instantBuild = false, bool restoration = false, bool checkOwnershipForBuildComplete = true)
    {
        base.Init(ownerPlayerID, bpConfig, parentRoom, slot, buildDuration, playAppearanceAnimations, instantBuild, restoration, checkOwnershipForBuildComplete);

        if (playAppearanceAnimations)
        {
            this.initVFX.Play(true);
        }

        // Links the end of the OnOpen animation, started in RPC_RunActivation, to the outcome
        // roll.
        this.faceSpriteAnim.MonitorAnimEvent("OnOpenEnd", this.OnOpenEndAnimEvent);
    }

    #region MainPanels

    protected override void RPC_RunInteraction(StaticString heroCategory, int heroID)
    {
        base.RPC_RunInteraction(heroCategory, heroID);

        // After base has stored the hero, only the owner side shows the panel; on other clients
        // the hero and flag are cleared right away.
        if (this.interactingHero == null || this.interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            IGameCameraService gameCameraSrv = Services.GetService<IGameCameraService>();
            if (gameCameraSrv.IsTacticalMapActive()
                || gameCameraSrv.IsSwitchingCamera)
            {
                // Returning here leaves isInteracting true from base, without any panel shown.
                return;
            }

            IGameControlService gameControlSrv = Services.GetService<IGameControlService>();
            gameControlSrv.ClosePanelsAtStartOfInteraction();

            SingletonManager.Get<CryoCapsulePanel>().Display(this);
        }
        else
        {
            this.interactingHero = null;
            this.isInteracting = false;
        }
    }
    #endregion
    
    #region Activation handling

    protected override void Awake()
    {
        base.Awake();

        this.audioEventManager = Services.GetService<IAudioEventService>();
    }

    /// <summary>
    /// ConsumeIndustry is called on the local player, so the cost is charged to whoever calls
    /// Activate.
    /// </summary>
    protected override bool PreActivationCheck()
    {
        // Check resources
        if (!(Player.LocalPlayer as Player).ConsumeIndustry(GameConfig.GetGameConfig().CryoCapsuleActivationIndustryCost))
        {
            // Returning false makes Activate call EndInteraction instead of broadcasting
            // activation.
            this.dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_CryoCapsuleActivationFailResources"));
            return false;
        }

        return true;
    }

    protected override void RPC_RunActivation()
    {
        // Base first disables the collider, marks the capsule activated and updates the module
        // count before the animation starts.
        base.RPC_RunActivation();

        this.faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnOpen);
        this.openVFX.Play(true);
    }

    private void OnOpenEndAnimEvent()
    {
        // Same ownership test as RPC_RunInteraction, applied to the interactingHero this client
        // holds when the animation ends.
        if (this.interactingHero == null || this.interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            GameConfig gameConfigManager = GameConfig.GetGameConfig();

            Dictionary<ActivationEvent, float> actProbabilities = new Dictionary<ActivationEvent, float>
            {
                { ActivationEvent.Food, gameConfigManager.CryoCapsuleFoodProbWeight },
                { ActivationEvent.Hero, gameConfigManager.CryoCapsuleHeroProbWeight },
                { ActivationEvent.ToxicCloud, gameConfigManager.CryoCapsuleToxicCloudProbWeight }
            };

            ActivationEvent pickedEvent = actProbabilities. GetWeightedRandom();
            switch (pickedEvent)
            {
                case ActivationEvent.Food:
                    Diagnostics.LogWarning("Cryo capsule activation: Food!");

                    // The random amount between CryoCapsuleMinFood and CryoCapsuleMaxFood is
                    // rounded before use, so a roll of 7.5 gives 8 food, and the feedback shows
                    // that same amount.
                    float foodQty = RandomGenerator.RangeFloat(gameConfigManager.CryoCapsuleMinFood, gameConfigManager.CryoCapsuleMaxFood).RoundHalfAwayFromZero();

                    (Player.LocalPlayer as Player).AddFood(foodQty, displayFeedback: true);
                    SingletonManager.Get<MainGameScreen>().DisplayFIDSGameFeedback(foodQty, SimulationProperties.Food, this.transform);

                    this.audioEventManager.Play2DEvent("Master/Jingles/Ressource");
                    break;
                case ActivationEvent.Hero:
                    Diagnostics.LogWarning("Cryo capsule activation: Hero!");

                    // When the pool has no hero left, the null result returns early and skips the
                    // removal broadcast below, so the capsule stays in place.
                    StaticString heroConfigName = this.dungeon.PickRandomHeroFromDiscoverablePool();
                    if (heroConfigName == null)
                    {
                        Diagnostics.LogError("No more available hero config!");
                        return;
                    }

                    this.audioEventManager.Play2DEvent("Master/Jingles/Hero");
                    // Sent to all so every client spawns the hero, owned by the local player, in
                    // the parent room at the capsule position plus spawnPosOffset.
                    this.dungeon.NetSyncElement.SendRPCToAll(SingletonRPC.Dungeon_DoSpawnHero, this.gameNetManager.GetLocalPlayerID(), heroConfigName, this.RoomElement.ParentRoom.UniqueID.ID, this.transform.position + this.spawnPosOffset, new StaticString(RoomEvent.Hero.ToString()), false, true);
                    break;
                case ActivationEvent.ToxicCloud:
                    // Unlike food, which only changes the local player, the cloud goes through an
                    // RPC so every client applies it to the room.
                    this.NetSyncElement.SendRPCToAll(UniqueIDRPC.CryoCapsule_SpawnToxicCloud);
                    break;
            }

            // Removes the capsule on all clients after food, a hero or a cloud; DoRemove lowers
            // ActivatingModuleCount again.
            this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Module_DoRemove, false);
        }
    }

    private void RPC_SpawnToxicCloud()
    {
        Diagnostics.LogWarning("Cryo capsule activation: Toxic cloud!");

        // The descriptor expires at the current turn plus CryoCapsuleToxicCloudTurnCount, so at
        // turn 10 with a count of 3 it lasts until turn 13.
        GameConfig gameConfigManager = GameConfig.GetGameConfig();

        // Turning parent room into a toxic cloud room
        this.RoomElement.ParentRoom.AddTemporarySimDescriptor(SimulationProperties.SimDescRoomToxicCloud, this.dungeon.Turn + gameConfigManager.CryoCapsuleToxicCloudTurnCount);
    }

    #endregion
}
