/*
 * Victory panel filled in on Show from the current Dungeon. It shows the score, the game time, a
 * ship, difficulty and version line, victory music, a background, and one portrait per hero who
 * was in the exit room at exit time. Showing it also starts the white fade, opens the victory chat
 * when available and commits achievements. Leaving it, by click or by pad select or back in
 * Update, returns to the main menu and may open the journal for a new highscore.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Audio;

using System.Collections.Generic;
using System.Linq;
using System;

using Application = Cyrotor.Unity.Framework.Application;


[AddComponentMenu("DOTE/GUI/Panel/VictoryPanel")]
public class VictoryPanel : GuiPanel
{
	[SerializeField]
	private AgePrimitiveLabel scoreLabel;
	[SerializeField]
	private AgePrimitiveLabel totalTimeLabel;
	[SerializeField]
	private AgePrimitiveLabel informationLabel;
	[SerializeField]
	private DynamicTextureLoader bgImageLoader;
	[SerializeField]
	private DynamicTextureLoader[] heroImageLoaders;
	[SerializeField]
	private string heroImagesPath;
	[SerializeField]
	private AgeTransform whiteFade;
	[SerializeField]
	private ChatPanelVictory chatPanelVictory;

	/// <summary>
	/// Looked up on the first Show and reused afterwards; OnClick opens the journal only when it
	/// has been set.
	/// </summary>
	GameNetworkManager gameNetManager = null;

	private IInputService inputManager;

	private DynamicTextureLoader victoryImageLoader;

	public override void Show(params object[] parameters)
	{
		base.Show(parameters);

		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		DungeonStatistics stats = dungeon.Statistics;

		if (gameNetManager == null)
		{
			gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
		}
		
		this.whiteFade.StartAllModifiers(true);

		this.chatPanelVictory.ShowIfAvailable();

		this.scoreLabel.Text = Mathf.Floor(dungeon.GetScore()).ToString();
		this.totalTimeLabel.Text = stats.GetStat(DungeonStatistics.Stat_GameTime).DurationToString("HH:mm:ss");

		string shipName = dungeon.ShipConfig.GetLocalizedName(false);
		// The difficulty's string form goes between %Difficulty and Title to build the title key.
		string difficulty = AgeLocalizer.Instance.LocalizeString("%Difficulty"+dungeon.Difficulty+"Title");
		string version = Application.Version.Major+"."+Application.Version.Minor+"."+Application.Version.Revision;

		this.informationLabel.Text = shipName +" - "+difficulty +" - "+ version;

		var audioLayeredMusicService = Cyrotor.Unity.Framework.Services.GetService<IAudioLayeredMusicService>();
		audioLayeredMusicService.StopAllMusics();
		audioLayeredMusicService.PlayLayeredMusic("MusicVictory", "MusicVictory");

		bgImageLoader.Load(null, false);

		List<Hero> exitedHeroes = new List<Hero>();
		exitedHeroes.AddRange(Hero.LocalPlayerActiveRecruitedHeroes);
		exitedHeroes.AddRange(Hero.RemotePlayersActiveRecruitedHeroes);
		// Local heroes come first, then remote ones; filtering keeps that order, which decides
		// which portrait slot each hero gets.
		exitedHeroes = exitedHeroes.Where(hero => hero.WasInExitRoomAtExitTime).ToList();

		for (int i = 0; i < heroImageLoaders.Length; i++)
		{
			DynamicTextureLoader loader = heroImageLoaders[i];
			AgeTransform loaderTransform = loader.GetComponent<AgeTransform>();
			// Slots beyond the number of exited heroes are hidden. For example, 4 loaders and 2
			// exited heroes fill slots 0 and 1 with images named Victory_ plus each hero's config
			// name.
			if (exitedHeroes.Count > i)
			{
				loader.Load(heroImagesPath + "Victory_" + exitedHeroes[i].Config.Name, true);
				loaderTransform.Visible = true;
			} else
			{
				loaderTransform.Visible = false;
			}	
		}

		AchievementManagerDOTE manager = SingletonManager.Get<AchievementManagerDOTE>(true);
		manager.Commit();
	}

	public override void Hide(bool instant = false)
	{
		base.Hide(instant);

		this.chatPanelVictory.Hide(instant);
	}

	private void OnClick()
	{
		IGameControlService gameControl = Cyrotor.Unity.Framework.Services.GetService<IGameControlService>();
		gameControl.GoBackToMainMenu(true);

		if (UserProfile.CurrentGameIsNewHighscore)
		{
			if (gameNetManager != null)
			{
				JournalPanel panel = SingletonManager.Get<JournalPanel>(true);
				panel.Show(gameNetManager.IsMultiplayerSession());
			}
		}

		this.Hide(false);
	}

	private void Update()
	{
		if (this.inputManager == null)
		{
			this.inputManager = Cyrotor.Unity.Framework.Services.GetService<IInputService>();
		}

		if (this.IsVisible)
		{
			// The chat shortcut takes priority. Pad select or back closes the panel only when the
			// chat control was not pressed this frame.
			if (this.inputManager.KeyboardShortcutEnabled && this.inputManager.GetControlDown(Control.Game_Chat))
			{
				this.chatPanelVictory.Focus();
			}
			// pad
			else if (this.inputManager.CurrentControlScheme == Cyrotor.Unity.Framework.ControlScheme.Pad)
			{
				if (this.inputManager.GetControlDown(Control.TutoPad_Select) || this.inputManager.GetControlDown(Control.Back))
				{
					this.OnClick();
				}
			}
		}
	}
}
