/*
 * Declares a hub of game-wide notifications. Each Trigger method has an event with a matching name
 * and delegate. Code that causes a change calls the Trigger method, and listeners subscribe to the
 * matching On event rather than holding a reference to the caller. Each pair carries only what its
 * delegate takes, such as a mouse button, the selected room, the built blueprint config or the
 * displayed hero. The tutorial triggers pair with events that drop the Tutorial suffix; for
 * example, TriggerRoomPoweredTutorialEvent pairs with OnRoomPowered.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
public interface IGameEventService : IService
{
    void TriggerInGameClickDownEvent(Cyrotor.Unity.View.MouseButton mouseButton);

    void TriggerDungeonFIDSChangedEvent();

    void TriggerDungeonTurnChangedEvent();

    void TriggerLastDoorOpenedEvent();

    void TriggerGamePhaseChangedEvent();

    void TriggerHeroSelectionEvent();

    void TriggerRoomSelectionEvent(Room selectedRoom);

    void TriggerModuleBuiltEvent(BluePrintConfig bpConfig);

    void TriggerDisplayedHeroStatsRefreshedEvent(Hero displayedHero);

    /// <summary>
    /// The sender is passed so that listeners of OnItemListSelected can tell which
    /// InventoryListPanel made the selection.
    /// </summary>
    void TriggerItemListSelectedEvent(InventoryListPanel sender, InventoryGuiItem inventoryGuiItem);

    void TriggerGameVictoryEvent();

    void TriggerGameStartedEvent();

    void TriggerGameStoppedEvent(bool killAutoSave);

    void TriggerHeroListChangedEvent();

    void TriggerMajorModuleCategorySelectedEvent();

    void TriggerMajorModuleCategoryUnselectedEvent();

    void TriggerMinorModuleCategorySelectedEvent();

    void TriggerMinorModuleCategoryUnselectedEvent();

    void TriggerDoorOpenedByHeroTutorialEvent();

    void TriggerHeroMovedToRoomTutorialEvent();

    void TriggerRoomPoweredTutorialEvent();

    void TriggerBuiltModuleTutorialEvent();

    /// <summary>
    /// Unlike the other triggers, this name has no Event suffix, and its event at
    /// OnRoomEventFinished is a plain System.Action with no arguments.
    /// </summary>
    void TriggerRoomEventFinished();
    
    event InGameClickDownEventHandler OnInGameClickDown;
    
    event DungeonFIDSChangedEventHandler OnDungeonFIDSChanged;
    
    event DungeonTurnChangedEventHandler OnDungeonTurnChanged;
    
    event LastDoorOpenedEventHandler OnLastDoorOpened;
    
    event GamePhaseChangedEventHandler OnGamePhaseChanged;
    
    event HeroSelectionEventHandler OnHeroSelectionChanged;
    
    event RoomSelectionEventHandler OnRoomSelectionChanged;
    
    event ModuleBuiltEventHandler OnModuleBuilt;
    
    event DisplayedHeroStatsRefreshedEventHandler OnDisplayedHeroStatsRefreshed;
    
    event ItemListSelectedEventHandler OnItemListSelected;
    
    event GameVictoryEventHandler OnGameVictory;
    
    event GameStartedEventHandler OnGameStarted;

    event GameStoppedEventHandler OnGameStopped;
    
    event HeroListChangedEventHandler OnHeroListChanged;
    
    event MajorModuleCategorySelectedEventHandler OnMajorModuleCategorySelected;
    
    event MajorModuleCategoryUnselectedEventHandler OnMajorModuleCategoryUnselected;
    
    event MinorModuleCategorySelectedEventHandler OnMinorModuleCategorySelected;
    
    event MinorModuleCategoryUnselectedEventHandler OnMinorModuleCategoryUnselected;

    event System.Action OnRoomEventFinished;

    event DoorOpenedByHeroTutorialEventHandler OnDoorOpenedByHero;

    event HeroMovedToRoomTutorialEventHandler OnHeroMovedToRoom;

    event RoomPoweredTutorialEventHandler OnRoomPowered;

    event BuiltModuleTutorialEventHandler OnBuiltModule;
}
