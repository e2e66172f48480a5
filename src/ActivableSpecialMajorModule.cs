/*
 * Gives button-activated modules a shared, networked flow of interacting and then activating.
 * Interact and Activate run on the interacting hero's owner side and check that the module is
 * alive and not yet activated. They then broadcast RPCs, so every client updates isInteracting,
 * interactingHero and hasBeenActivated in the same way. Activate first runs the subclass
 * PreActivationCheck and ends the interaction if it fails. RPC_RunActivation raises the dungeon's
 * ActivatingModuleCount and DoRemove lowers it, each followed by UpdateGamePhase.
 */
using Cyrotor;
using System.Linq;
using UnityEngine;


/// <summary>
/// SpecialMajorModules that are activated by pressing a button are implemented in the Unity entry point from one of this class childs ! \o/
/// </summary>

public abstract class ActivableSpecialMajorModule : SpecialMajorModule
{
    /// <summary>
    /// Set on every client by RPC_RunInteraction and null when no hero was given or the lookup
    /// fails; subclasses check its ownership to choose which client runs local-only effects.
    /// </summary>
    protected Hero interactingHero = null;
    protected bool isInteracting = false;

    /// <summary>
    /// Set only in RPC_RunActivation; once true, Interact and Activate are rejected, so a module
    /// activates at most once.
    /// </summary>
    protected bool hasBeenActivated = false;

    public override void Interact(Hero interactingHero)
    {
        if (!HealthCpnt.IsAlive())
        {
            Diagnostics.LogError("{0} > Unable to interact: module has been destroyed!", this.name);
            return;
        }

        if (this.hasBeenActivated)
        {
            Diagnostics.LogError("{0} > Unable to interact: already activated!", this.name);
            return;
        }

        if (interactingHero != null && !interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            Diagnostics.LogError("{0} > ActivableSpecialMajorModule.EndInteraction should only be called on interacting hero's owner side!", this.name);
            return;
        }

        // A Hero reference cannot be sent over the network, so it goes as its category string and
        // numeric ID (empty string and 0 when there is no hero), and receivers resolve the pair
        // through UniqueIDManager.
        this.NetSyncElement.SendRPCToAll(this.GetType(), "RunInteraction", new object[] { interactingHero != null ? interactingHero.UniqueID.GetCategory().ToString() : string.Empty, interactingHero != null ? interactingHero.UniqueID.ID : 0 });
    }

    protected virtual void RPC_RunInteraction(StaticString heroCategory, int heroID)
    {
        Component heroFromUniqueID = UniqueIDManager.Get(heroCategory, heroID);
        Hero newInteractingHero = heroFromUniqueID != null ? heroFromUniqueID.GetComponent<Hero>() : null;

        this.isInteracting = true;
        this.interactingHero = newInteractingHero;
    }

    public virtual void EndInteraction()
    {
        if (!this.isInteracting)
        {
            Diagnostics.LogError("{0} > Unable to end interaction: not interacting!", this.name);
            return;
        }

        if (!HealthCpnt.IsAlive())
        {
            Diagnostics.LogError("{0} > Unable to end interaction: module has been destroyed!", this.name);
            return;
        }

        if (interactingHero != null && !interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            Diagnostics.LogError("{0} > ActivableSpecialMajorModule.EndInteraction should only be called on interacting hero's owner side!", this.name);
            return;
        }

        this.NetSyncElement.SendRPCToAll(this.GetType(), "RunInteractionEnd");
    }

    protected virtual void RPC_RunInteractionEnd()
    {
        this.isInteracting = false;
    }

    public void Activate()
    {
        if (!this.HealthCpnt.IsAlive())
        {
            Diagnostics.LogError("{0} > Unable to activate: module has been destroyed!", this.name);
            return;
        }

        if (this.hasBeenActivated)
        {
            Diagnostics.LogError("{0} > Unable to activate: already activated!", this.name);
            return;
        }

        if (interactingHero != null && !interactingHero.NetSyncElement.IsOwnedByLocalPlayer())
        {
            Diagnostics.LogError("{0} > ActivableSpecialMajorModule.Activate should only be called on interacting hero's owner side!", this.name);
            return;
        }

        // The check runs only on the calling side, before the broadcast, so any cost it consumes
        // is paid once; on failure EndInteraction broadcasts so all clients clear isInteracting.
        if (!this.PreActivationCheck())
        {
            this.EndInteraction();
            return;
        }

        base.NetSyncElement.SendRPCToAll(this.GetType(), "RunActivation");
    }

    protected abstract bool PreActivationCheck();

    protected virtual void RPC_RunActivation()
    {
        // Runs on every client, so each one rejects further Interact and Activate calls for this
        // module.
        this.GetComponent<Collider>().enabled = false;
        this.isInteracting = false;
        this.hasBeenActivated = true;
        // The count is raised here and lowered in DoRemove, and UpdateGamePhase is re-run after
        // each change.
        this.dungeon.ActivatingModuleCount++;
        this.dungeon.UpdateGamePhase();
    }

    public override void DoRemove(bool checkOwnership = true)
    {
        base.DoRemove(checkOwnership);

        this.dungeon.ActivatingModuleCount--;
        this.dungeon.UpdateGamePhase();
    }
}
