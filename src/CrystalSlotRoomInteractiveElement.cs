/*
 * Shows the crystal-slot GUI in the exit room only while the crystal is unplugged and a selected
 * hero carrying it stands in that room. SetParentRoom wires hero movement, hero selection and
 * crystal-state events to RefreshGUIVisibility, and OnDestroy removes them.
 */
using Cyrotor.Unity.Framework;

public class CrystalSlotRoomInteractiveElement : RoomInteractiveElement
{
	private Dungeon dungeon;

	public override void SetParentRoom(Room parentRoom)
	{
		base.SetParentRoom(parentRoom);
		// Clears earlier subscriptions first, so calling SetParentRoom again does not register
		// each handler twice.
		UnregisterEvents();
		Room.OnHeroEnteredOrExitedExitRoom += OnHeroEnteredOrExitedParentRoom;
		Cyrotor.Unity.Framework.Services.GetService<IGameEventService>().OnHeroSelectionChanged += RefreshGUIVisibility;
		dungeon = SingletonManager.Get<Dungeon>(true);
		dungeon.OnCrystalStateChanged += OnCrystalStateChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		UnregisterEvents();
	}

	private void UnregisterEvents()
	{
		Room.OnHeroEnteredOrExitedExitRoom -= OnHeroEnteredOrExitedParentRoom;
		IGameEventService gameEventService = Cyrotor.Unity.Framework.Services.GetService<IGameEventService>();
		if (gameEventService != null)
		{
			gameEventService.OnHeroSelectionChanged -= RefreshGUIVisibility;
		}
		if (dungeon != null)
		{
			dungeon.OnCrystalStateChanged -= OnCrystalStateChanged;
		}
	}

	private void OnCrystalStateChanged(CrystalState state)
	{
		RefreshGUIVisibility();
	}

	private void OnHeroEnteredOrExitedParentRoom(Hero hero, bool enter)
	{
		RefreshGUIVisibility();
	}

	protected override bool ShouldGUIBeDisplayed()
	{
		// Reads dungeon, which is set only in SetParentRoom, so that call must come first.
		if (!base.ShouldGUIBeDisplayed() || !base.ParentRoom.IsExitRoom || dungeon.CurrentCrystalState != CrystalState.Unplugged)
		{
			return false;
		}
		for (int i = 0; i < Hero.SelectedHeroes.Count; i++)
		{
			Hero hero = Hero.SelectedHeroes[i];
			if (hero.HasCrystal && hero.RoomElement.ParentRoom == base.ParentRoom)
			{
				return true;
			}
		}
		return false;
	}
}
