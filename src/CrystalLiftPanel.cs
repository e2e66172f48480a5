/*
 * Shows an exit control while a hero in the dungeon's exit room carries the crystal, and lets the
 * player who owns that hero end the level. RefreshContent does the work: it counts heroes in the
 * exit room against all active recruited heroes, local and remote, then decides visibility,
 * whether the exit toggle is usable, the label text and which colour pair to use. It runs again on
 * the room entry or exit, hero death and recruitment events subscribed in OnLoad. Update also
 * calls it whenever the active hero total drifts from the cached count. The dungeon reference
 * exists only between OnLoadGame and OnUnloadGame, so Update does nothing outside a game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;

public class CrystalLiftPanel : GuiPanel
{
	private Dungeon dungeon;
	/// <summary>
	/// Sum of local and remote active recruited heroes from the last refresh or mouse enter; Update
	/// compares the live sum against it to catch changes that no subscribed event reports.
	/// </summary>
	private int activeHeroCount;
	/// <summary>
	/// Fetched lazily on the first Update where the toggle is usable, then reused.
	/// </summary>
	private IInputService inputManager;

	[SerializeField]
	private AgePrimitiveLabel heroesCountLabel;
	[SerializeField]
	private AgeControlToggleRadial exitToggle;
	[SerializeField]
	private AgePrimitiveImage buttonImage;
	[SerializeField]
	private AgePrimitiveImage buttonHightlightImage;
	[SerializeField]
	private AgeModifierColor buttonColorModifier;
	[SerializeField]
	private AgeModifierScale buttonScaleModifier;
	[SerializeField]
	private AgePrimitiveImage arrowImage;
	[SerializeField]
	private AgeModifierPosition arrowPositionModifier;
	[SerializeField]
	private Color allHeroesPresentBrightColor;
	[SerializeField]
	private Color missingHeroesBrightColor;
	[SerializeField]
	private Color allHeroesPresentDarkColor;
	[SerializeField]
	private Color missingHeroesDarkColor;

	public override void RefreshContent()
	{
		base.RefreshContent();

		// Room not loaded
		if (this.dungeon.ExitRoom == null)
			return;

		// For example, 2 heroes in the exit room out of 3 active ones gives the label "2" and "3"
		// and selects the missing-heroes colours below.
		var exitRoomHeroCount = this.dungeon.ExitRoom.Heroes.Count;
		this.activeHeroCount = Hero.LocalPlayerActiveRecruitedHeroes.Count + Hero.RemotePlayersActiveRecruitedHeroes.Count;

		bool crystalCarried = false;
		bool actionAvailable = false;

		// Only the first crystal carrier found decides actionAvailable, because the loop stops
		// there; remote players still see the panel but get no usable toggle.
		for (int i = 0, c = exitRoomHeroCount; i < c; i++)
		{
			Hero hero = this.dungeon.ExitRoom.Heroes[i];
			if (hero.HasCrystal)
			{
				crystalCarried = true;
				actionAvailable = hero.IsRecruited && hero.NetSyncElement.IsOwnedByLocalPlayer();
				break;
			}
		}

		// Show or hide the panel
		if (crystalCarried && !this.IsVisible)
		{
			// Checked against IsVisible so Show is called only on the hidden-to-visible
			// transition, not on every refresh.
			Show();
		}
		else if (!crystalCarried)
		{
			// With no carrier the rest is skipped, so the toggle, label and colours keep their
			// last values until the next refresh that finds a carrier.
			if (this.IsVisible)
				Hide();

			return;
		}

		// Enable or disable the toggle
		exitToggle.AgeTransform.Visible = actionAvailable;
		// The arrow is hidden through alpha only, so its position animation keeps its own state.
		arrowImage.AgeTransform.Alpha = actionAvailable ? 1 : 0;
		// The localized text carries two placeholders that are replaced with the room count and
		// the active total.
		heroesCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%CrystalLiftHeroesReady")
			.Replace("$exitRoomHeroCount", exitRoomHeroCount.ToString())
			.Replace("$activeHeroCount", this.activeHeroCount.ToString());

		// Equal counts mean every active hero is in the exit room; any other value, including more
		// heroes in the room than active ones, uses the missing-heroes colours.
		if (exitRoomHeroCount == this.activeHeroCount)
		{
			buttonColorModifier.StartColor = allHeroesPresentDarkColor;
			buttonColorModifier.EndColor = allHeroesPresentBrightColor;
			heroesCountLabel.TintColor = allHeroesPresentBrightColor;

			// While the colour modifier runs it drives the tint itself, so the direct tint is set
			// only when it is stopped, such as after the Reset in OnMouseEnter.
			if (!buttonColorModifier.IsStarted())
				buttonImage.TintColor = allHeroesPresentBrightColor;
		}
		else if (exitRoomHeroCount != this.activeHeroCount)
		{
			buttonColorModifier.StartColor = missingHeroesDarkColor;
			buttonColorModifier.EndColor = missingHeroesBrightColor;
			heroesCountLabel.TintColor = missingHeroesBrightColor;

			if (!buttonColorModifier.IsStarted())
				buttonImage.TintColor = missingHeroesBrightColor;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		// Undoes the disable done by OnExitToggleClick, so the toggle can be clicked again each
		// time the panel reappears.
		exitToggle.AgeTransform.Enable = true;
		exitToggle.State = false;
		buttonColorModifier.StartAnimation();
		arrowPositionModifier.StartAnimation();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Animations and the highlight are cleared before the base hide, so the next OnShow starts
		// them from a clean state.
		buttonColorModifier.Reset();
		arrowPositionModifier.Reset();
		buttonHightlightImage.AgeTransform.Alpha = 0f;

		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();

		this.dungeon = SingletonManager.Get<Dungeon>();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.dungeon = null;

		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();

		// Each handler only calls RefreshContent; OnUnload removes the same three handlers.
		Room.OnHeroEnteredOrExitedExitRoom += OnHeroEnteredOrExitedExitRoom;
		Hero.OnActiveHeroDeath += OnActiveHeroDeath;
		Hero.OnHeroRecruited += OnHeroRecruited;

		// Load textures
		this.buttonImage.GetComponent<DynamicTextureLoader>().Load();
		this.buttonHightlightImage.GetComponent<DynamicTextureLoader>().Load();

		// Init variables
		this.buttonHightlightImage.AgeTransform.Alpha = 0;
	}

	protected override void OnUnload()
	{
		base.OnUnload();

		Room.OnHeroEnteredOrExitedExitRoom -= OnHeroEnteredOrExitedExitRoom;
		Hero.OnActiveHeroDeath -= OnActiveHeroDeath;
		Hero.OnHeroRecruited -= OnHeroRecruited;
	}

	private void OnHeroEnteredOrExitedExitRoom(Hero hero, bool enter)
	{
		this.RefreshContent();
	}

	private void OnActiveHeroDeath()
	{
		this.RefreshContent();
	}

	private void OnHeroRecruited()
	{
		this.RefreshContent();
	}

	/// <summary>
	/// Reached from both the toggle click and the Toggle_Invest input in Update.
	/// </summary>
	private void ExitDungeon()
	{
		this.dungeon.LevelOver(true);
	}

	private void OnExitToggleClick()
	{
		// Disabling the toggle blocks repeat clicks until OnShow enables it again.
		exitToggle.AgeTransform.Enable = false;
		this.buttonColorModifier.Reset();
		this.buttonHightlightImage.AgeTransform.Alpha = 1f;
		this.arrowImage.AgeTransform.Alpha = 0f;
		this.ExitDungeon();
	}

	/// <summary>
	/// Hovering stops the colour pulse and holds the button at the bright colour for the current
	/// head count, with a partial highlight.
	/// </summary>
	private void OnMouseEnter()
	{
		int exitRoomHeroCount = this.dungeon.ExitRoom.Heroes.Count;
		this.activeHeroCount = Hero.LocalPlayerActiveRecruitedHeroes.Count + Hero.RemotePlayersActiveRecruitedHeroes.Count;

		this.buttonColorModifier.Reset();

		if (exitRoomHeroCount == this.activeHeroCount)
			this.buttonImage.TintColor = this.allHeroesPresentBrightColor;
		else if (exitRoomHeroCount != this.activeHeroCount)
			this.buttonImage.TintColor = this.missingHeroesBrightColor;

		this.buttonHightlightImage.AgeTransform.Alpha = 0.4f;
	}

	private void OnMouseLeave()
	{
		// The toggle state stays false unless the exit was chosen, so the pulse and arrow resume
		// only while no exit is under way.
		if (!exitToggle.State)
		{
            this.buttonColorModifier.StartAnimation();
			this.arrowPositionModifier.StartAnimation();
			this.buttonHightlightImage.AgeTransform.Alpha = 0f;
		}
	}

	void Update()
    {
		if (dungeon == null)
			return;

		// The input shortcut works only while the panel is shown, the toggle is visible (the local
		// player can act) and the game is not paused (timeScale above zero).
		if (this.IsVisible && exitToggle.AgeTransform.Visible && (Time.timeScale > 0))
		{
			if (this.inputManager == null)
				this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();

			if (this.inputManager.GetControlDown(Control.Toggle_Invest))
				this.ExitDungeon();
		}

		// Polling here keeps the label and colours current when the active total changes without
		// one of the subscribed events.
		if ((this.activeHeroCount != (Hero.LocalPlayerActiveRecruitedHeroes.Count + Hero.RemotePlayersActiveRecruitedHeroes.Count)))
			this.RefreshContent();
	}
}
