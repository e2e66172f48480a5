/*
 * Extends the framework GameManager. Service binding waits for the platform service and, when the
 * platform is running, also binds the networking service. After the game is created it launches
 * the game, and on release it starts a memory-freeing coroutine.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Networking;
using Cyrotor.Unity.Platform;
using UnityEngine;

public class GameManager : global::Cyrotor.Unity.Game.GameManager
{
	public override IEnumerator BindServices ()
	{
		yield return base.BindServices ();
		// A LastError of 0 means the base binding succeeded; the loop below polls once per frame
		// until the platform service is registered.
		if (base.LastError == 0) {
			IPlatformService steamManager = Services.GetService<IPlatformService> ();
			while (steamManager == null) {
				yield return null;
				steamManager = Services.GetService<IPlatformService> ();
			}
			if (steamManager.IsPlatformSpecificRunning) {
				// Resets the status to code 0 with a waiting message while the networking service
				// is bound.
				base.SetLastError (0, "Waiting for service dependencies...");
				yield return base.BindService<INetworkingService> (delegate(INetworkingService service) {
					this.RegisterSteamNetworkingMessageClasses (service);
				});
			}
		}
		yield break;
	}

	protected override IEnumerator OnCreateGameAsync ()
	{
		yield return base.OnCreateGameAsync ();
		// The created game must be this project's Game type; any other type throws.
		Game game = this.Game as Game;
		if (game == null) {
			throw new global::Cyrotor.Unity.Game.GameException ("Invalid null game.");
		}
		yield return game.Launch ();
		yield break;
	}

	/// <summary>
	/// A null service sets error code 10; otherwise the success status is recorded.
	/// </summary>
	private void RegisterSteamNetworkingMessageClasses (INetworkingService steamNetworkingService)
	{
		if (steamNetworkingService == null) {
			base.SetLastError (10, "The steam networking service is down; cannot register the game client & server messages for translation.");
			return;
		}
		base.SetLastError (0, "All steam networking messages have been registered.");
	}

	public override void ReleaseGame ()
	{
		base.ReleaseGame ();
		base.StartCoroutine (DungeonsApplication.FreeMemory ());
	}

	/// <summary>
	/// Holds a single static GameGraphicSettings instance, created when the type is first used.
	/// </summary>
	public class Preferences
	{
		public static GameGraphicSettings GameGraphicSettings {
			get {
				return GameManager.Preferences.gameGraphicSettings;
			}
		}

		private static GameGraphicSettings gameGraphicSettings = new GameGraphicSettings ();
	}
}
