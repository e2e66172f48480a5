/*
 * Acts as a central publish-subscribe hub: other code subscribes to its twenty-three events and
 * calls the matching Trigger method to raise one, so publishers and listeners never reference each
 * other. BindServices registers the instance with Services under IGameEventService, which is how
 * other code reaches it. Each Trigger method checks whether its event has subscribers and, if so,
 * invokes them synchronously with its arguments; with none it returns doing nothing. The
 * subscriber lists are the only state it keeps.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

/// <summary>
/// Holds no game data of its own, so the events carry everything listeners receive.
/// </summary>
public class GameEventManager : Manager, IGameEventService, IService
{
	public GameEventManager()
	{
	}

	/// <summary>
	/// Handlers of each event run on the caller's thread in subscription order; an exception in one
	/// skips the rest and reaches whoever called the Trigger method.
	/// </summary>
	public event InGameClickDownEventHandler OnInGameClickDown;
	public event DungeonFIDSChangedEventHandler OnDungeonFIDSChanged;
	public event DungeonTurnChangedEventHandler OnDungeonTurnChanged;
	public event LastDoorOpenedEventHandler OnLastDoorOpened;
	public event GamePhaseChangedEventHandler OnGamePhaseChanged;
	public event HeroSelectionEventHandler OnHeroSelectionChanged;
	public event RoomSelectionEventHandler OnRoomSelectionChanged;
	public event ModuleBuiltEventHandler OnModuleBuilt;
	public event DisplayedHeroStatsRefreshedEventHandler OnDisplayedHeroStatsRefreshed;
	public event ItemListSelectedEventHandler OnItemListSelected;
	public event GameVictoryEventHandler OnGameVictory;
	public event GameStoppedEventHandler OnGameStopped;
	public event GameStartedEventHandler OnGameStarted;
	public event HeroListChangedEventHandler OnHeroListChanged;
	public event MajorModuleCategorySelectedEventHandler OnMajorModuleCategorySelected;
	public event MajorModuleCategoryUnselectedEventHandler OnMajorModuleCategoryUnselected;
	public event MinorModuleCategorySelectedEventHandler OnMinorModuleCategorySelected;
	public event MinorModuleCategoryUnselectedEventHandler OnMinorModuleCategoryUnselected;
	public event Action OnRoomEventFinished;
	/// <summary>
	/// These four events use handler types whose names mark them for the tutorial, and are raised
	/// by the four Trigger methods ending in TutorialEvent.
	/// </summary>
	public event DoorOpenedByHeroTutorialEventHandler OnDoorOpenedByHero;
	public event HeroMovedToRoomTutorialEventHandler OnHeroMovedToRoom;
	public event RoomPoweredTutorialEventHandler OnRoomPowered;
	public event BuiltModuleTutorialEventHandler OnBuiltModule;

	/// <summary>
	/// Runs as an enumerator, so each step happens only as the caller advances it; registration
	/// waits until the base step has been yielded.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		base.SetLastError(0, "Waiting for service dependencies...");
		// Until this line runs, lookups of IGameEventService through Services cannot return this
		// instance, so subscribers should not expect it earlier.
		Services.AddService<IGameEventService>(this);
	}

	public void TriggerInGameClickDownEvent(MouseButton mouseButton)
	{
		// A field-like event is null when no one has subscribed, and invoking a null delegate
		// throws NullReferenceException; every Trigger method below repeats this guard.
		if (this.OnInGameClickDown != null)
		{
			this.OnInGameClickDown(mouseButton);
		}
	}

	public void TriggerDungeonFIDSChangedEvent()
	{
		if (this.OnDungeonFIDSChanged != null)
		{
			this.OnDungeonFIDSChanged();
		}
	}

	public void TriggerDungeonTurnChangedEvent()
	{
		if (this.OnDungeonTurnChanged != null)
		{
			this.OnDungeonTurnChanged();
		}
	}

	public void TriggerLastDoorOpenedEvent()
	{
		if (this.OnLastDoorOpened != null)
		{
			this.OnLastDoorOpened();
		}
	}

	public void TriggerGamePhaseChangedEvent()
	{
		if (this.OnGamePhaseChanged != null)
		{
			this.OnGamePhaseChanged();
		}
	}

	public void TriggerHeroSelectionEvent()
	{
		if (this.OnHeroSelectionChanged != null)
		{
			this.OnHeroSelectionChanged();
		}
	}

	public void TriggerRoomSelectionEvent(Room selectedRoom)
	{
		if (this.OnRoomSelectionChanged != null)
		{
			this.OnRoomSelectionChanged(selectedRoom);
		}
	}

	public void TriggerModuleBuiltEvent(BluePrintConfig bpConfig)
	{
		if (this.OnModuleBuilt != null)
		{
			this.OnModuleBuilt(bpConfig);
		}
	}

	public void TriggerDisplayedHeroStatsRefreshedEvent(Hero displayedHero)
	{
		if (this.OnDisplayedHeroStatsRefreshed != null)
		{
			this.OnDisplayedHeroStatsRefreshed(displayedHero);
		}
	}

	/// <summary>
	/// Forwards the panel as the sender so one handler can tell which inventory list the item came
	/// from.
	/// </summary>
	public void TriggerItemListSelectedEvent(InventoryListPanel sender, InventoryGuiItem inventoryGuiItem)
	{
		if (this.OnItemListSelected != null)
		{
			this.OnItemListSelected(sender, inventoryGuiItem);
		}
	}

	public void TriggerGameVictoryEvent()
	{
		if (this.OnGameVictory != null)
		{
			this.OnGameVictory();
		}
	}

	public void TriggerGameStartedEvent()
	{
		if (this.OnGameStarted != null)
		{
			this.OnGameStarted();
		}
	}

	/// <summary>
	/// The flag is passed through unchanged; what it does to saving is decided by the handlers.
	/// </summary>
	public void TriggerGameStoppedEvent(bool killAutoSave)
	{
		if (this.OnGameStopped != null)
		{
			this.OnGameStopped(killAutoSave);
		}
	}

	public void TriggerHeroListChangedEvent()
	{
		if (this.OnHeroListChanged != null)
		{
			this.OnHeroListChanged();
		}
	}

	public void TriggerMajorModuleCategorySelectedEvent()
	{
		if (this.OnMajorModuleCategorySelected != null)
		{
			this.OnMajorModuleCategorySelected();
		}
	}

	public void TriggerMajorModuleCategoryUnselectedEvent()
	{
		if (this.OnMajorModuleCategoryUnselected != null)
		{
			this.OnMajorModuleCategoryUnselected();
		}
	}

	public void TriggerMinorModuleCategorySelectedEvent()
	{
		if (this.OnMinorModuleCategorySelected != null)
		{
			this.OnMinorModuleCategorySelected();
		}
	}

	public void TriggerMinorModuleCategoryUnselectedEvent()
	{
		if (this.OnMinorModuleCategoryUnselected != null)
		{
			this.OnMinorModuleCategoryUnselected();
		}
	}

	public void TriggerDoorOpenedByHeroTutorialEvent()
	{
		if (this.OnDoorOpenedByHero != null)
		{
			this.OnDoorOpenedByHero();
		}
	}

	public void TriggerHeroMovedToRoomTutorialEvent()
	{
		if (this.OnHeroMovedToRoom != null)
		{
			this.OnHeroMovedToRoom();
		}
	}

	public void TriggerRoomPoweredTutorialEvent()
	{
		if (this.OnRoomPowered != null)
		{
			this.OnRoomPowered();
		}
	}

	public void TriggerBuiltModuleTutorialEvent()
	{
		if (this.OnBuiltModule != null)
		{
			this.OnBuiltModule();
		}
	}

	/// <summary>
	/// Uses the event name without this, which refers to the same field as the other methods.
	/// </summary>
	public void TriggerRoomEventFinished()
	{
		if (OnRoomEventFinished != null)
		{
			OnRoomEventFinished();
		}
	}
}
