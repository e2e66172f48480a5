/*
 * Drives the main menu screen. On load it loads the menu panel and, if the command line gave a
 * lobby ID, joins that Steam lobby once. On show it waits until application memory is freed and
 * leaves the tactical map if it is active. It then shows either the console first prompt or the
 * regular menu panel. After that it may show a one-time community event disclaimer and warnings
 * for missing Steam or a differing hash.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class MainMenuScreen : GuiScreen
{
  [SerializeField]
  private MainMenuPanel mainMenuPanel;
  [SerializeField]
  private XboxMainMenuPanel mainMenuPanelXbox;
  private IGameCameraService gameCameraService;

  protected override IEnumerator OnLoad()
  {
    this.mainMenuPanel.Load();
    yield return base.OnLoad();
    // The lobby ID is cleared after joining so a later load does not join again; an invalid ID is
    // left unchanged.
    if (DungeonsApplication.CommandLineArguments.ConnectLobby != 0UL)
    {
      SteamID steamIDLobby = new SteamID(DungeonsApplication.CommandLineArguments.ConnectLobby);
      if ((bool) steamIDLobby.IsValid)
      {
        Services.GetService<IGameControlService>().JoinMultiplayerGame((ulong) steamIDLobby, false);
        DungeonsApplication.CommandLineArguments.ConnectLobby = 0UL;
      }
    }
  }

  protected override IEnumerator OnShow(params object[] parameters)
  {
    yield return base.OnShow(parameters);
    // Waits one frame per pass until memory freeing is finished, before touching the camera or the
    // panels.
    while (DungeonsApplication.IsFreeingMemory)
    {
      Diagnostics.Log("Waiting for application memory to be freed...");
      yield return (object) null;
    }
    if (this.gameCameraService == null)
      this.gameCameraService = Services.GetService<IGameCameraService>();
    if (this.gameCameraService.IsTacticalMapActive())
      this.gameCameraService.SwitchToGameCamera(false);
    // The console case is detected by the presence of an IXboxGameControlService.
    bool console = Services.GetService<IXboxGameControlService>() != null;
    // The regular menu panel is not shown while the game selection or journal panel is visible.
    if (console && this.mainMenuPanelXbox.IsFirstPrompt)
      this.mainMenuPanelXbox.Display();
    else if (!SingletonManager.Get<GameSelectionPanel>(true).IsVisible && !SingletonManager.Get<JournalPanel>(true).IsVisible)
      this.mainMenuPanel.Show();
    Diagnostics.Log("Show main menu screen");
    CommunityEventConfig activeCommunityEventConfig = SingletonManager.Get<PrivateGameConfigManager>(true).GetActiveCommunityEventConfig();
    // The disclaimer shows at most once per registry key, because the flag is stored right after
    // it is displayed. Events without a key never show it.
    if (activeCommunityEventConfig != null && !string.IsNullOrEmpty(activeCommunityEventConfig.disclaimerAckRegistryKey) && !Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>((StaticString) activeCommunityEventConfig.disclaimerAckRegistryKey, false))
    {
      SingletonManager.Get<DisclaimerPanel>(true).Display(AgeLocalizer.Instance.LocalizeString(activeCommunityEventConfig.disclaimerTitle), AgeLocalizer.Instance.LocalizeString(activeCommunityEventConfig.disclaimerMessage), activeCommunityEventConfig.disclaimerMoreInfoURL);
      Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>((StaticString) activeCommunityEventConfig.disclaimerAckRegistryKey, true);
    }
    // The missing-Steam warning appears only off console, when SteamUtils is null.
    if ((object) SteamAPI.SteamUtils == null && !console)
      SingletonManager.Get<WarningPanel>(true).SetContentAndShow("%NoSteam_Message", "%NoSteam_Title");
    if (HashManager.IsHashDifferent)
      SingletonManager.Get<WarningPanel>(true).SetContentAndShow("%DifferentHash_Message", "%DifferentHash_Title");
  }

  protected override IEnumerator OnHide(bool instant)
  {
    yield return base.OnHide(instant);
    if (this.mainMenuPanelXbox.IsVisible)
      this.mainMenuPanelXbox.Hide();
  }
}
