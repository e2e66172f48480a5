/*
 * Shows the dust stock as a bar and one power indicator per poweable room, plays the crystal
 * attack alert, and mirrors the room power toggle mode. RefreshContent runs on show and on the
 * dungeon change event subscribed in OnLoad. Clicking the bar pushes the toggle state into the
 * game control service, and that service's mode event writes the state back into the toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class DustBarPanel : GuiPanel
{
	[SerializeField]
	private AgeTransform dustBar;
	[SerializeField]
	private AgeTransform dustBarMeter;
	[SerializeField]
	private DynamicTextureLoader roomEnergyBackground;
	[SerializeField]
	private AgeTransform roomEnergyTable;
	[SerializeField]
	private Transform roomEnergyPfb;
	[SerializeField]
	private AgeModifier crystalAttackAlertMod;
	[SerializeField]
	private float crystalAttackAlertDuration;

	private AgeControlToggle toggle;
	private IGameControlService gameControlManager;
	private Cyrotor.Unity.Audio.IAudioEventService audioEventService;
	private FMOD.Event crystalAttackAlertSFXEvent;

	public override void RefreshContent()
    {
        base.RefreshContent();

		Dungeon dungeon = SingletonManager.Get<Dungeon>();
		// The bar is the meter's width scaled by stock over maximum, so a full stock fills the
		// meter.
		this.dustBar.Width = this.dustBarMeter.Width * (dungeon.DustStock / dungeon.GetMaxDustStock());

		// One item per poweable room; the array holds only nulls because RefreshRoomEnergy uses
		// just the index.
		roomEnergyTable.ReserveChildren(dungeon.GetMaxPoweredRoomCount(), roomEnergyPfb, "RoomEnergyItem");
		roomEnergyTable.RefreshChildrenArray(new object[dungeon.GetMaxPoweredRoomCount()], new AgeTransform.RefreshTableItem<object>(this.RefreshRoomEnergy));
	}

	/// <summary>
	/// Repeated calls lengthen the alert: the pending stop is cancelled and rescheduled for the
	/// full duration.
	/// </summary>
	public void PlayCrystalAttackAlert()
	{
		CancelInvoke("StopCrystalAttackAlert");

		// Restarts the animation only if it is idle or winding down after StopCrystalAttackAlert;
		// a repeating one keeps going.
		if (crystalAttackAlertMod.IsStarted() == false || crystalAttackAlertMod.Repeating == false)
			crystalAttackAlertMod.StartAnimation();

		crystalAttackAlertMod.Repeating = true;
		Invoke("StopCrystalAttackAlert", crystalAttackAlertDuration);

		// The sound starts once and is held until StopCrystalAttackAlert, so overlapping alerts
		// never stack it.
		if (crystalAttackAlertSFXEvent == null)
			crystalAttackAlertSFXEvent = audioEventService.Play2DEvent("Master/Environment/CrystalAlarm");
	}

	protected override void Awake()
	{
		base.Awake();

		toggle = GetComponent<AgeControlToggle>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
    {
		yield return base.OnShow(parameters);

		roomEnergyBackground.Load();

        this.RefreshContent();
    }

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		gameControlManager = Services.GetService<IGameControlService>();
		audioEventService = Services.GetService<Cyrotor.Unity.Audio.IAudioEventService>();

		IGameEventService gameEventManager = Services.GetService<IGameEventService>();
		gameEventManager.OnDungeonFIDSChanged += this.OnDungeonFIDSChanged;
		gameControlManager.OnRoomPowerToggleModeChanged += this.OnRoomPowerToggleModeChanged;
	}

	private void StopCrystalAttackAlert()
	{
		// Clearing Repeating lets the current cycle finish instead of cutting it off.
		crystalAttackAlertMod.Repeating = false;

		if (crystalAttackAlertSFXEvent != null)
		{
			audioEventService.StopEvent(crystalAttackAlertSFXEvent);
			crystalAttackAlertSFXEvent = null;
		}
	}

	private void RefreshRoomEnergy(AgeTransform tableItem, object obj, int index)
	{
		RoomEnergyItem item = tableItem.GetComponent<RoomEnergyItem>();

		// Items light up in order up to the powered count: with 5 slots and 3 powered, indices 0
		// to 2 are on and 3 and 4 are off.
		item.SetState(index + 1 <= SingletonManager.Get<Dungeon>().GetPoweredRoomCount());
	}

    private void OnDungeonFIDSChanged()
    {
		RefreshContent();
    }

	private void OnRoomPowerToggleModeChanged(bool on)
	{
		if (toggle != null)
			toggle.State = on;
	}

	private void OnDustBarClick()
    {
		gameControlManager.SetRoomPowerToggleMode(toggle.State);
    }
}
