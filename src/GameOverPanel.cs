/*
 * Shows the end-of-game summary. Show closes the game menu and requester, fills the labels from
 * the dungeon's score and statistics, loads child textures, swaps the music and commits
 * achievements. Continue returns to the main menu and opens the journal for a new highscore. The
 * network manager and input service are fetched lazily, in Show and Update respectively.
 */
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GameOverPanel : GuiPanel
{
	[SerializeField]
	private AgePrimitiveLabel scoreLabel;

	[SerializeField]
	private AgePrimitiveLabel totalTimeLabel;

	[SerializeField]
	private AgePrimitiveLabel mobCountLabel;

	[SerializeField]
	private AgePrimitiveLabel doorCountLabel;

	[SerializeField]
	private ChatPanelGameOver chatPanelGameOver;

	private GameNetworkManager gameNetManager;

	private IInputService inputManager;

	public override void Show(params object[] parameters)
	{
		base.Show(parameters);
		SingletonManager.Get<GameMenuPanel>().Hide();
		SingletonManager.Get<RequesterPanel>().Hide();
		Dungeon dungeon = SingletonManager.Get<Dungeon>();
		DungeonStatistics statistics = dungeon.Statistics;
		if (gameNetManager == null)
		{
			gameNetManager = SingletonManager.Get<GameNetworkManager>();
		}
		chatPanelGameOver.ShowIfAvailable();
		// The score is floored before display, so 123.7 shows as "123".
		scoreLabel.Text = Mathf.Floor(dungeon.GetScore()).ToString();
		totalTimeLabel.Text = statistics.GetStat(DungeonStatistics.Stat_GameTime).DurationToString("HH:mm:ss");
		mobCountLabel.Text = statistics.GetStat(DungeonStatistics.Stat_KilledMobs).ToString();
		// Two door statistics are summed, so 5 opened doors plus 2 action-opened doors replace
		// "$Turn" with "7".
		doorCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%TurnCount").Replace("$Turn", (statistics.GetStat(DungeonStatistics.Stat_OpenedDoors) + statistics.GetStat(DungeonStatistics.Stat_ActionOpenedDoors)).ToString());
		DynamicTextureLoader[] componentsInChildren = GetComponentsInChildren<DynamicTextureLoader>();
		DynamicTextureLoader[] textureLoaders = componentsInChildren;
		foreach (DynamicTextureLoader dynamicTextureLoader in textureLoaders)
		{
			dynamicTextureLoader.Load(null, false);
		}
		IAudioLayeredMusicService service = Services.GetService<IAudioLayeredMusicService>();
		// All music is stopped before the game-over track starts.
		service.StopAllMusics();
		service.PlayLayeredMusic("MusicGameOver", "MusicGameOver");
		SingletonManager.Get<AchievementManagerDOTE>().Commit();
	}

	public override void Hide(bool instant = false)
	{
		base.Hide(instant);
		chatPanelGameOver.Hide(instant);
	}

	private void OnClickContinue()
	{
		Services.GetService<IGameControlService>().GoBackToMainMenu(true);
		// gameNetManager is set only by Show, so the journal opens only after Show has run and the
		// game is a new highscore.
		if (UserProfile.CurrentGameIsNewHighscore && gameNetManager != null)
		{
			SingletonManager.Get<JournalPanel>().Show(gameNetManager.IsMultiplayerSession());
		}
	}

	private void Update()
	{
		if (inputManager == null)
		{
			// Fetched on the first Update.
			inputManager = global::Cyrotor.Unity.Framework.Services.GetService<IInputService>();
		}
		// The chat control focuses chat only while the panel is visible and keyboard shortcuts are
		// on.
		if (base.IsVisible && inputManager.KeyboardShortcutEnabled && inputManager.GetControlDown(Control.Chat))
		{
			chatPanelGameOver.Focus();
		}
	}
}
