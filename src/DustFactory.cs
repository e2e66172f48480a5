/*
 * Consumes local industry on activation and then yields dust or explodes. Interaction plays the
 * opening animation on every client, but the panel opens only where the interacting hero is null
 * or locally owned. On that same side RPC_RunActivation rolls against DustFactoryExplosionProb and
 * broadcasts either a dust-loot effect or an explosion. When the disappear animation ends, an
 * explosion makes the server destroy every module slot of the parent room. Without an explosion
 * the module is removed on all clients.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;


/// <summary>
/// Activating it yields some dust, with a chance to explode instead !\o/
/// </summary>

public class DustFactory : ActivableSpecialMajorModule
{
    // Audio Events
    private IAudioEventService audioEventManager = null;

    [SerializeField]
    private ParticleSystem openingVFX;

    [SerializeField]
    private ParticleSystem dustLootVFX;

    [SerializeField]
    private ParticleSystem explosionVFX;

    /// <summary>
    /// Set only by the broadcast RPC_Explode, so every client agrees on which branch
    /// OnDisappearEndAnimEvent takes.
    /// </summary>
    private bool isExploding = false;

    public override void Init(ulong ownerPlayerID, BluePrintConfig bpConfig, Room parentRoom, ModuleSlot slot, float buildDuration, bool playAppearanceAnimations = true, bool instantBuild = false, bool restoration = false, bool checkOwnershipForBuildComplete = true)
    {
        base.Init(ownerPlayerID, bpConfig, parentRoom, slot, buildDuration, playAppearanceAnimations, instantBuild, restoration, checkOwnershipForBuildComplete);

        // The disappear animation triggered in RPC_Explode ends by calling this callback.
        this.faceSpriteAnim.MonitorAnimEvent("OnDisappearEnd", this.OnDisappearEndAnimEvent);
    }

    #region MainPanels

    protected override void RPC_RunInteraction(StaticString heroCategory, int heroID)
    {
        base.RPC_RunInteraction(heroCategory, heroID);

        IGameCameraService gameCameraSrv = Services.GetService<IGameCameraService>();
        if (gameCameraSrv.IsTacticalMapActive()
            || gameCameraSrv.IsSwitchingCamera)
        {
            // Returning here skips the panel and the animations but leaves isInteracting set by
            // base.
            return;
        }

        IGameControlService gameControlSrv = Services.GetService<IGameControlService>();
        gameControlSrv.ClosePanelsAtStartOfInteraction();

        // Only the owner side gets the panel, while the animation and VFX below play on every
        // client.
        if (this.interactingHero == null || this.interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            SingletonManager.Get<DustFactoryPanel>().Display(this);
        }

        this.faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnOpen);
        this.openingVFX.Play(true);
    }

    protected override void RPC_RunInteractionEnd()
    {
        base.RPC_RunInteractionEnd();

        // Plays after base has cleared isInteracting on every client.
        this.faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnClose);
    }

    #endregion

    #region Activation handling

    protected override void Awake()
    {
        base.Awake();

        this.audioEventManager = Services.GetService<IAudioEventService>();
    }

    protected override bool PreActivationCheck()
    {
        // Check resources
        if (!(Player.LocalPlayer as Player).ConsumeIndustry(GameConfig.GetGameConfig().DustFactoryActivationIndustryCost))
        {
            // Returning false makes Activate call EndInteraction so the factory closes on all
            // clients.
            this.dungeon.EnqueueErrorNotification(AgeLocalizer.Instance.LocalizeString("%Error_DustFactoryActivationFailResources"));
            return false;
        }

        return true;
    }

    protected override void RPC_RunActivation()
    {
        base.RPC_RunActivation();

        // The roll happens on a single side and only its result is broadcast, so all clients see
        // the same outcome.
        if (this.interactingHero == null || this.interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            GameConfig gameConfigManager = GameConfig.GetGameConfig();

            // A roll above the explosion probability gives dust: with a probability of 0.2, a roll
            // of 0.35 gives dust and a roll of 0.1 explodes.
            if (RandomGenerator.RangeFloat(0.0f, 1.0f) > gameConfigManager.DustFactoryExplosionProb)
            {
                float dustQty = RandomGenerator.RangeFloat(gameConfigManager.DustFactoryMinDust, gameConfigManager.DustFactoryMaxDust).RoundHalfAwayFromZero();

                // Dust is added and its feedback shown on this client only; the broadcast that
                // follows carries no amount, so other clients only play the loot effects.
                this.dungeon.AddDust(dustQty, displayFeedback: true);
                SingletonManager.Get<MainGameScreen>().DisplayFIDSGameFeedback(dustQty, SimulationProperties.Dust, this.transform);

                this.NetSyncElement.SendRPCToAll(UniqueIDRPC.DustFactory_ProduceDustLoot);
            }
            else
            {
                // This failure sound plays on the rolling client only, while the explosion sound
                // plays on every client in RPC_Explode.
                this.audioEventManager.Play2DEvent("Master/Events/DustIndustryFail");
                this.NetSyncElement.SendRPCToAll(UniqueIDRPC.DustFactory_Explode);
            }
        }
    }

    private void RPC_ProduceDustLoot()
    {
        Diagnostics.LogWarning("Dust factory activation: Dust loot!");

        this.dustLootVFX.Play(true);
        this.faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnUsage);
    }

    private void RPC_Explode()
    {
        Diagnostics.LogWarning("Dust factory activation: Explosion!");

        this.isExploding = true;
        this.faceSpriteAnim.Trigger(SpriteAnimationTrigger.OnDisappear);

        // Moving the VFX under the module's parent separates it from the module's own transform,
        // so destroying the module's GameObject does not destroy it.
        this.explosionVFX.transform.parent = this.transform.parent;
        this.explosionVFX.Play(true);

        base.audioEmitter.PlayEvent("Master/Events/DustIndustryExplosion");
    }

    private void OnDisappearEndAnimEvent()
    {
        if (this.isExploding)
        {
            // Every client reaches this branch, but only the server or single player destroys the
            // room's slots.
            if (this.gameNetManager.IsServerOrSinglePlayer())
            {
                this.RoomElement.ParentRoom.DestroyAllModuleSlots();
            }
        }
        else
        {
            this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Module_DoRemove, false);
        }
    }

    #endregion
}
