using System;
using UnityEngine;


/// <summary>
/// Next level is reachable through one of those slots !\o/
/// </summary>

public class CrystalModuleSlot : ModuleSlot
{
    /// <summary>
    /// Only exit slots get an offscreen marker and the flash effect.
    /// </summary>
    public bool IsExitSlot { get; private set; }

    [SerializeField]
    private GameObject flashAnimPfb;

    [SerializeField]
    private GameObject destroyAnimPfb;

    private OffscreenMarker crystalMarker;

    public void OpenSlot()
    {
        this.spriteAnim.Trigger(SpriteAnimationTrigger.OnUnplug);
    }

    public void CloseSlot()
    {
        this.spriteAnim.Trigger(SpriteAnimationTrigger.OnPlug);
    }

    public void Init(ulong ownerPlayerID, Room parentRoom, bool isExitSlot = false)
    {
        base.Init(parentRoom, false);
        this.UniqueID.RequestUniqueIDForPlayer(ownerPlayerID);
        this.IsExitSlot = isExitSlot;

        if (this.IsExitSlot)
        {
            // This stays null for non-exit slots, which is why it is checked before being hidden.
            this.crystalMarker = SingletonManager.Get<Dungeon>().DisplayCrystalAndExitOffscreenMarkers(this.transform);
        }
    }

    /// <summary>
    /// This method actualy plays a FX once exit is really revealed !
    /// </summary>
    public void PlayFlashAnimation()
    {
        if (this.IsExitSlot)
        {
            // The prefab's own position acts as an offset from the slot. Parenting after spawning
            // keeps the world position and makes the effect follow the slot.
            GameObject go = Instantiate(this.flashAnimPfb, this.transform.position + this.flashAnimPfb.transform.position, this.transform.rotation) as GameObject;
            go.transform.parent = this.transform;

            if (this.crystalMarker != null)
            {
                this.crystalMarker.Hide();
            }
        }
    }

    /// <summary>
    /// Play animation that is played when one hero is spawning this crystal after a Kapul death!
    /// </summary>
    public void PlayDestroyFlashAnimation()
    {
        GameObject go = Instantiate(this.destroyAnimPfb, this.transform.position + this.destroyAnimPfb.transform.position, this.transform.rotation) as GameObject;
        go.transform.parent = this.transform;

        var soundEventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Audio.IAudioEventService>();
        // With no audio service registered, the effect plays without sound.
        if (soundEventService != null)
            soundEventService.Play2DEvent("Master/Environment/CrystalDestruction");
    }
}
