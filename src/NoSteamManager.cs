/*
 * Registers one object as both the platform service and the Steam client service without starting
 * Steam. IsPlatformSpecificRunning reports false and the game language comes back empty.
 * BindServices records code 0 with a message instead of initializing the API. UserId and SteamUser
 * are never set here, so they keep their defaults of 0 and null.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Platform;
using UnityEngine;
using Cyrotor.Interop.Steamworks;

[Serializable]
public class NoSteamManager : Manager, IPlatformService, Cyrotor.Unity.Steam.ISteamClientService, IService
{
	public bool IsPlatformSpecificRunning
	{
		get
		{
			return false;
		}
	}

	public ulong UserId { get; private set; }

	public string GetCurrentGameLanguage()
	{
		string result = string.Empty;
		return result;
	}

	/// <summary>
	/// The base binding is awaited first, so this object registers itself only after the base
	/// Manager has finished its own setup.
	/// </summary>
	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		// The same instance answers lookups for both IPlatformService and ISteamClientService.
		Services.AddService<IPlatformService>(this);
		Services.AddService<Cyrotor.Unity.Steam.ISteamClientService>(this);
		// Reports code 0 with a message instead of calling into Steamworks; nothing else in this
		// class touches the Steam API.
		base.SetLastError(0, "Skipping the Steam API...");
		yield break;
	}

    /// <summary>
    /// These events are only declared; this class never raises them, so handlers attached to them
    /// are never called.
    /// </summary>
    public event EventHandler<UserChangedEventArgs> OnUserSignedIn;
    public event EventHandler<UserChangedEventArgs> OnUserChanged;
    public event EventHandler<UserChangedEventArgs> OnUserSignOutStarted;
    public event EventHandler<UserChangedEventArgs> OnUserSignedOut;
    public event EventHandler<SignInCompleteEventArgs> OnUserSignInMenuClosed;
    public event EventHandler<System.EventArgs> OnCurrentUserChanged;
    public event EventHandler<System.EventArgs> OnXboxUserProfileLoaded;

    public event EventHandler<Cyrotor.Unity.Steam.SteamGameOverlayActivatedEventArgs> SteamGameOverlayActivated;
    public event EventHandler<Cyrotor.Unity.Steam.SteamGameLobbyJoinRequestedEventArgs> SteamGameLobbyJoinRequested;
    public event EventHandler<Cyrotor.Unity.Steam.SteamGameRichPresenceJoinRequestedEventArgs> SteamGameRichPresenceJoinRequested;
    public event EventHandler<Cyrotor.Unity.Steam.SteamShutdownRequestedEventArgs> SteamShutdownRequested;
    public event EventHandler<Cyrotor.Unity.Steam.SteamShutdownEventArgs> SteamShutdown;
    public event EventHandler<PersonaStateChangedEventArgs> ClientPersonaStateChanged;
    public event EventHandler<SteamServerConnectFailureEventArgs> ClientSteamServerConnectFailure;

    /// <summary>
    /// Never assigned in this class, so it stays null.
    /// </summary>
    public SteamUser SteamUser { get; private set; }
}
