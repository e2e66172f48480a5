/*
 * Runs a popup options panel for keyboard bindings, screen resolution and resolution mode,
 * fullscreen, vsync, high-definition UI, the controller scheme flag and five audio volumes. OnLoad
 * resolves the services and subscribes to their change events. OnShow snapshots the current
 * volumes and rebuilds an in-memory binding dictionary from registry keys, and RefreshContent
 * pushes service state into the widgets. Resolution, fullscreen and HD UI changes are applied at
 * once and rolled back from a Yes/No dialog; vsync and volumes are applied live. OnHide then saves
 * bindings and display settings, or discards binding edits and restores every saved value,
 * depending on saveSettings, which only SaveAndHide sets to true.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameUI.Scripts;


/// <summary>
/// Options panel class : contains all options related methods
/// </summary>
public class OptionsPanel : PopupMenuPanel
{
    // Volumes
    [SerializeField]
    private float displayedVolumeMultiplier;

    // Control bindings
    [SerializeField]
    private Transform controlBindingLinePrefab;
    /// <summary>
    /// Holds one row per entry of controlRegistryPathsAndBindings, each instantiated from
    /// controlBindingLinePrefab and filled by RefreshControlBinding.
    /// </summary>
    [SerializeField]
    private AgeTransform controlBindingsTable;
    [SerializeField]
    private AgeControlScrollView controlBindingsScrollView;

    // Screen resolution
    [SerializeField]
    private AgeControlDropList resolutionDropList;
    /// <summary>
    /// Its items are rebuilt from availableModes on every refresh, so its SelectedItem is an index
    /// into availableModes, not into the ResolutionMode enum.
    /// </summary>
    [SerializeField]
    private AgeControlDropList resolutionModeDropList;
    [SerializeField]
    private AgeControlToggle fullscreenToggle;
    /// <summary>
    /// Disabled and given an error tooltip by UpdateHighDefinitionUIAvailability whenever the GUI
    /// settings service reports that HD UI cannot be used.
    /// </summary>
    [SerializeField]
    private AgeControlToggle highDefinitionUIToggle;
    [SerializeField]
    private AgeControlToggle vSyncToggle;

    // Control scheme
    [SerializeField]
    private AgeControlToggle controlSchemeToggle;

    // Volumes
    [SerializeField]
    private AgeControlSlider masterVolSlider;
    /// <summary>
    /// Each slider and label pair is written through UpdateVolumeDisplay: the label shows the
    /// rounded display value and the slider holds the unrounded one.
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel masterVolValue;
    [SerializeField]
    private AgeControlSlider bgmVolSlider;
    [SerializeField]
    private AgePrimitiveLabel bgmVolValue;
    [SerializeField]
    private AgeControlSlider ambianceVolSlider;
    [SerializeField]
    private AgePrimitiveLabel ambianceVolValue;
    [SerializeField]
    private AgeControlSlider sfxVolSlider;
    [SerializeField]
    private AgePrimitiveLabel sfxVolValue;
    [SerializeField]
    private AgeControlSlider guiVolSlider;
    [SerializeField]
    private AgePrimitiveLabel guiVolValue;

    // Services
    private IGameResolutionService gameResolutionManager;
    private IAudioVolumeService audioVolumeManager;
    private IGuiSettingsService guiSettingsManager;
    private IInputService inputManager;
    /// <summary>
    /// Shared modal dialog used for every confirmation on this panel; it is fetched and asserted
    /// non-null in OnLoad.
    /// </summary>
    private RequesterPanel requesterPanel;

    // Original options settings (to restore in case of a cancel)
    private bool saveSettings; // "Save Settings" if true, "Cancel Settings" otherwise

    // Original volumes
    private float originalMasterVolume;
    /// <summary>
    /// Captured in OnShow and written back to the audio service in OnHide when the panel closes
    /// without saving.
    /// </summary>
    private float originalBGMVolume;
    private float originalAmbianceVolume;
    private float originalSFXVolume;
    private float originalGUIVolume;

    // Control things (bindings...)
    private Dictionary<StaticString, List<string>> controlRegistryPathsAndBindings = new Dictionary<StaticString, List<string>>();
    /// <summary>
    /// Every resolved registry path found by BuildControlsBindingsDictionary, including paths left
    /// out of the dictionary because they hold a deletion key; ResetControlBindings clears all of
    /// them.
    /// </summary>
    private StaticString[] controlRegistryPaths;
    /// <summary>
    /// A binding token equal to an entry here means deletion: typed as a new binding it becomes
    /// KeyCode.None's name, and read from the registry it hides the whole control from the panel.
    /// </summary>
    private static readonly string[] DeletionKeys = { "Escape" };

    // Bindings datas (when one is being changed)
    private StaticString bindingControlRegistryPath;
    /// <summary>
    /// Pending edit kept by ChangeControlBinding, because the confirmation callback only receives a
    /// Result and must still know which path and line to update.
    /// </summary>
    private List<string> bindingValues;
    private ControlBindingLine controlBindingLine;

    // Resolution modes
    private List<ResolutionMode> availableModes = new List<ResolutionMode>();

    // Services
    private SelectableManager selectableManager;

    /// <summary>
    /// The binding table height is zeroed before reserving rows so ArrangeChildren recomputes it
    /// from the rows, and the scroll view is notified only after arranging so that its range
    /// matches the new height.
    /// </summary>
    public override void RefreshContent()
    {
        base.RefreshContent();

        // Reserve area
        controlBindingsTable.Height = 0;
        // Reserves one row per dictionary entry, named "ControlBinding" and built from the prefab.
        controlBindingsTable.ReserveChildren(controlRegistryPathsAndBindings.Count, controlBindingLinePrefab, "ControlBinding");

        // Refresh control bindings
        controlBindingsTable.RefreshChildrenIList<KeyValuePair<StaticString, List<string>>>(
            controlRegistryPathsAndBindings.ToList<KeyValuePair<StaticString, List<string>>>(),
            RefreshControlBinding);

        // Set height, and arrange children
        controlBindingsTable.ArrangeChildren();

        // Let the scrollview do its job and handle scrolling
        controlBindingsScrollView.OnPositionRecomputed();

        // Refresh displays
        UpdateControlScheme();
        // Sets resolutionDropList.SelectedItem before it rebuilds the mode list, which on gamepad
        // reads that index.
        UpdateResolutionOptions();
        UpdateVSyncOption();
        UpdateMasterVolumeDisplay();
        UpdateBGMVolumeDisplay();
        UpdateAmbianceVolumeDisplay();
        UpdateSFXVolumeDisplay();
        UpdateGUIVolumeDisplay();
    }

    /// <summary>
    /// Called back by a ControlBindingLine with the control's full binding list, where the new key
    /// is already stored at newBindingIndex. Unknown paths are ignored. A deletion key is rewritten
    /// to "None"; any other key is checked against the other controls. When some share it, a Yes/No
    /// dialog asks first; otherwise the change is committed straight through
    /// OnChangeControlBindingConfirm.
    /// </summary>
    public void ChangeControlBinding(StaticString controlRegistryPath, List<string> bindings, int newBindingIndex, ControlBindingLine controlBindingLine)
    {
        // Update binding only if the controlRegistryPath exist
        if (controlRegistryPathsAndBindings.ContainsKey(controlRegistryPath))
        {
            // Set current data for callback
            this.controlBindingLine = controlBindingLine;
            bindingControlRegistryPath = controlRegistryPath;
            bindingValues = bindings;

            // Check whether we're deleting this item, or not
            int deletionIndex = Array.IndexOf<string>(DeletionKeys, bindings[newBindingIndex]);
            string[] bindingsSharedWith = null;
            if (deletionIndex >= 0)
            {
                bindings[newBindingIndex] = KeyCode.None.ToString();
            }
            else
            {
                // Find if some controls re already registered with this key binding
                bindingsSharedWith = controlRegistryPathsAndBindings.Where<KeyValuePair<StaticString, List<string>>>(
                                                                        (binding) =>
                                                                        {
                                                                            // The Count test only needs the other list to be
                                                                            // long enough, while Contains matches the key in any
                                                                            // slot. For example, another control holding
                                                                            // ["Space", ""] conflicts with "Space" typed into
                                                                            // slot 1, since Count 2 > 1 and Contains is true.
                                                                            return binding.Value.Count > newBindingIndex &&
                                                                                   binding.Value.Contains(bindings[newBindingIndex]) &&
                                                                                   binding.Key != controlRegistryPath;
                                                                        })
                                                     .Select<KeyValuePair<StaticString, List<string>>, string>(
                                                        (binding) =>
                                                        {
                                                            // Each conflicting control is named by localizing
                                                            // "%ControlBindings" plus the path's last segment
                                                            // after '/'; a path ending in "/Jump" gives
                                                            // "%ControlBindingsJump".
                                                            return AgeLocalizer.Instance.LocalizeString("%ControlBindings"
                                                                                                        + binding.Key.ToString().Substring(binding.Key.ToString().LastIndexOf('/') + 1));
                                                        })
                                                     .ToArray();

            }

            // If bindings already exist, ask for confirmation
            if (bindingsSharedWith != null && bindingsSharedWith.Length > 0 && bindings[newBindingIndex] != "None")
            {
                // Builds a bulleted list, for example "\n- A\n- B", which replaces {1}, while the
                // key itself replaces {0}.
                string pathsAndbindingValues = "\n- " + string.Join("\n- ", bindingsSharedWith);
                requesterPanel.Display(AgeLocalizer.Instance.LocalizeString("%SameBindingConfirmMessage")
                                                    .Replace("{1}", pathsAndbindingValues)
                                                    .Replace("{0}", bindings[newBindingIndex]),
                                        OnChangeControlBindingConfirm,
                                        RequesterPanel.ButtonsMode.YesNo,
                                        "%SameBindingConfirmTitle");
            }
            else
            {
                // With no conflict the change is committed the same way a Yes answer would commit
                // it.
                OnChangeControlBindingConfirm(RequesterPanel.Result.Yes);
            }
        }
    }

    /// <summary>
    /// On Yes, stores the pending list under the pending path in memory only; the registry is
    /// written later by SaveControlsBindings if the panel closes with saveSettings true. On any
    /// answer the line is redrawn from the dictionary, so after a No it shows the stored value
    /// again.
    /// </summary>
    public void OnChangeControlBindingConfirm(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            controlRegistryPathsAndBindings[bindingControlRegistryPath] = bindingValues;
        }

        // Refresh the text in the control anyway, to be sure it has the right things
        controlBindingLine.UpdateBindingText(controlRegistryPathsAndBindings[bindingControlRegistryPath]);
    }

    #region Display Updates

    /// <summary>
    /// The five display updates read the current volume from the audio service and push it to the
    /// matching slider and label; RefreshContent calls all of them, as does OnAudioVolumesChanged
    /// on gamepad.
    /// </summary>
    public void UpdateMasterVolumeDisplay()
    {
        UpdateVolumeDisplay(masterVolSlider, masterVolValue, audioVolumeManager.GetMasterVolume());
    }

    public void UpdateBGMVolumeDisplay()
    {
        UpdateVolumeDisplay(bgmVolSlider, bgmVolValue, audioVolumeManager.GetBGMVolume());
    }

    public void UpdateAmbianceVolumeDisplay()
    {
        UpdateVolumeDisplay(ambianceVolSlider, ambianceVolValue, audioVolumeManager.GetAmbianceVolume());
    }

    public void UpdateSFXVolumeDisplay()
    {
        UpdateVolumeDisplay(sfxVolSlider, sfxVolValue, audioVolumeManager.GetSFXVolume());
    }

    public void UpdateGUIVolumeDisplay()
    {
        UpdateVolumeDisplay(guiVolSlider, guiVolValue, audioVolumeManager.GetGUIVolume());
    }

    #endregion

    #region Loading/Showing/Hiding

    /// <summary>
    /// Turns on the base refresh loop, since the handlers below only set NeedRefresh and do not
    /// redraw directly. OnShow and Update read these services, and Update guards against
    /// inputManager still being null before this runs.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        UseRefreshLoop = true;

        gameResolutionManager = Services.GetService<IGameResolutionService>();
        guiSettingsManager = Services.GetService<IGuiSettingsService>();
        audioVolumeManager = Services.GetService<IAudioVolumeService>();
        inputManager = Services.GetService<IInputService>();
        requesterPanel = SingletonManager.Get<RequesterPanel>();
        Diagnostics.Assert(requesterPanel != null);

        // Register events
        gameResolutionManager.OnGameResolutionChanged += OnGameResolutionChanged;
        gameResolutionManager.OnVSyncChanged += OnVSyncChanged;
        audioVolumeManager.OnAudioVolumesChanged += OnAudioVolumesChanged;
    }

    /// <summary>
    /// Clears saveSettings so that any close other than SaveAndHide counts as a cancel. It also
    /// rebuilds the binding dictionary from the registry, which drops edits left from earlier
    /// showings, and snapshots the volumes to restore.
    /// </summary>
    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        // Reset output options
        saveSettings = false;

        // Retrieve the control registry paths and values
        BuildControlsBindingsDictionary();

        // Save current volumes
        originalMasterVolume = audioVolumeManager.GetMasterVolume();
        originalBGMVolume = audioVolumeManager.GetBGMVolume();
        originalAmbianceVolume = audioVolumeManager.GetAmbianceVolume();
        originalSFXVolume = audioVolumeManager.GetSFXVolume();
        originalGUIVolume = audioVolumeManager.GetGUIVolume();

        // Refresh display
        NeedRefresh = true;
    }

    /// <summary>
    /// Stops refreshing after the base hide. The save branch writes changed bindings to the
    /// registry and saves resolution, vsync and GUI settings; volumes are kept as they are live.
    /// The cancel branch only clears the in-memory bindings, leaving the registry untouched, then
    /// restores resolution, vsync, HD UI and the snapshot volumes.
    /// </summary>
    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);

        NeedRefresh = false;

        if (saveSettings)
        {
            SaveControlsBindings();
            gameResolutionManager.SaveCurrentGameResolution();
            gameResolutionManager.SaveVSync();
            guiSettingsManager.SaveCurrentGameResolution();
        }
        else
        {
            controlRegistryPathsAndBindings.Clear();
            gameResolutionManager.RestoreSavedResolution();
            gameResolutionManager.RestoreSavedVSync();
            guiSettingsManager.RestoreSavedHighDefinitionUI();
            audioVolumeManager.SetMasterVolume(originalMasterVolume);
            audioVolumeManager.SetBGMVolume(originalBGMVolume);
            audioVolumeManager.SetAmbianceVolume(originalAmbianceVolume);
            audioVolumeManager.SetSFXVolume(originalSFXVolume);
            audioVolumeManager.SetGUIVolume(originalGUIVolume);
        }
    }

    #endregion

    /// <summary>
    /// Updates the screen resolution section of the options.
    /// </summary>
    private void UpdateResolutionOptions()
    {
        // Fill resolutions dropdown
        ScreenResolution[] availableScreenResolutions = gameResolutionManager.GetAvailableScreenResolutions();
        // Resolution names and tooltips are localized only while ItemTable is null or empty; later
        // refreshes reuse that list and only move the selection.
        if (resolutionDropList.ItemTable == null || resolutionDropList.ItemTable.Length == 0)
        {
            string[] itemTable = new string[availableScreenResolutions.Length];
            string[] tooltipTable = new string[availableScreenResolutions.Length];
            for (int i = 0; i < availableScreenResolutions.Length; i++)
            {
                // Build tooltip
                string resolutionNameKey, resolutionTooltipKey;
                // Precedence is pixel perfect, then same ratio, then plain. The chosen name has
                // $Width and $Height replaced, so a 1920 by 1080 entry gets "1920" and "1080".
                if (gameResolutionManager.IsResolutionPixelPerfect(availableScreenResolutions[i]))
                {
                    resolutionNameKey = "%ScreenResolutionName_PixelPerfect";
                    resolutionTooltipKey = "%ScreenResolutionTooltip_PixelPerfect";
                }
                else if (gameResolutionManager.IsResolutionSameRatio(availableScreenResolutions[i]))
                {
                    resolutionNameKey = "%ScreenResolutionName_SameRatio";
                    resolutionTooltipKey = "%ScreenResolutionTooltip_SameRatio";
                }
                else
                {
                    resolutionNameKey = "%ScreenResolutionName";
                    resolutionTooltipKey = "%ScreenResolutionTooltip";
                }

                itemTable[i] = AgeLocalizer.Instance.LocalizeString(resolutionNameKey)
                                    .Replace("$Width", availableScreenResolutions[i].Width.ToString())
                                    .Replace("$Height", availableScreenResolutions[i].Height.ToString());

                tooltipTable[i] = AgeLocalizer.Instance.LocalizeString(resolutionTooltipKey);
            }
            resolutionDropList.ItemTable = itemTable;
            resolutionDropList.TooltipTable = tooltipTable;
        }

        // Set dropdown resolutions index
        ScreenResolution resolution = gameResolutionManager.CurrentGameResolution.ScreenResolution;
        // If the current resolution is not in the list, SelectedItem is left as it was.
        for (int resolutionIndex = 0; resolutionIndex < availableScreenResolutions.Length; resolutionIndex++)
        {
            if ((availableScreenResolutions[resolutionIndex].Width == resolution.Width) &&
                (availableScreenResolutions[resolutionIndex].Height == resolution.Height))
            {
                resolutionDropList.SelectedItem = resolutionIndex;
                break;
            }
        }

        // Update resolution mode dropdown list
        UpdateResolutionModeDropList();

        // Set fullscreen checkbox
        fullscreenToggle.State = gameResolutionManager.CurrentGameResolution.Fullscreen;

        // Update high-definition UI availability
        UpdateHighDefinitionUIAvailability();
    }

    /// <summary>
    /// Computes which modes are allowed for one resolution. With keyboard and mouse this is the
    /// applied resolution; with a gamepad it is the one highlighted in the dropdown, so the mode
    /// list follows the highlight before anything is applied.
    /// </summary>
    private void UpdateResolutionModeDropList()
    {
        // Update items array is allowed mode changed for currently selected resolution
        GameResolution currentGameResolution = gameResolutionManager.CurrentGameResolution;

        // We only authorize mouse / the gamepad to change the desired resolution ratio. We let the current one if we are in keyboard.
        ScreenResolution selectedScreenResolution = inputManager.CurrentControlScheme == ControlScheme.KeyboardMouse
                                                    ? currentGameResolution.ScreenResolution
                                                    : gameResolutionManager.GetAvailableScreenResolutions()[resolutionDropList.SelectedItem];

        availableModes.Clear();
        // Rules: a pixel-perfect resolution allows only PixelPerfect, and a same-ratio one allows
        // PixelPerfect and NoBorders. Otherwise PixelPerfect is offered if a best pixel-perfect
        // resolution exists, SameRatio if none exists or if the best same-ratio size differs from
        // it, and NoBorders always comes last.
        if (gameResolutionManager.IsResolutionPixelPerfect(selectedScreenResolution))
        {
            availableModes.Add(ResolutionMode.PixelPerfect);
        }
        else if (gameResolutionManager.IsResolutionSameRatio(selectedScreenResolution))
        {
            availableModes.Add(ResolutionMode.PixelPerfect);
            availableModes.Add(ResolutionMode.NoBorders);
        }
        else
        {
            ScreenResolution screenResolution;
            if (gameResolutionManager.TryGetBestPixelPerfectResolution(selectedScreenResolution, out screenResolution))
            {
                availableModes.Add(ResolutionMode.PixelPerfect);

                ScreenResolution bestSameRatioResolution = gameResolutionManager.GetBestSameRatioResolution(selectedScreenResolution);
                // When both searches return the same size, SameRatio is left out, giving
                // [PixelPerfect, NoBorders].
                if (screenResolution.Width != bestSameRatioResolution.Width || screenResolution.Height != bestSameRatioResolution.Height)
                {
                    availableModes.Add(ResolutionMode.SameRatio);
                }
            }
            else
            {
                availableModes.Add(ResolutionMode.SameRatio);
            }
            availableModes.Add(ResolutionMode.NoBorders);
        }

        // Build new dropdown items
        string[] itemTable = new string[availableModes.Count];
        string[] tooltipTable = new string[availableModes.Count];
        for (int modeIndex = 0; modeIndex < availableModes.Count; modeIndex++)
        {
            // Keys come from the enum name, for example "%ResolutionModeName_NoBorders" and
            // "%ResolutionModeTooltip_NoBorders".
            itemTable[modeIndex] = AgeLocalizer.Instance.LocalizeString("%ResolutionModeName_" + availableModes[modeIndex]);
            tooltipTable[modeIndex] = AgeLocalizer.Instance.LocalizeString("%ResolutionModeTooltip_" + availableModes[modeIndex]);
        }
        resolutionModeDropList.ItemTable = itemTable;
        resolutionModeDropList.TooltipTable = tooltipTable;

        // Set dropdown resolution mode index
        int modeValue = availableModes.IndexOf(currentGameResolution.Mode);
        if (modeValue >= 0)
        {
            resolutionModeDropList.SelectedItem = modeValue;
        }
    }

    private void UpdateVSyncOption()
    {
        vSyncToggle.State = gameResolutionManager.VSync;
    }

    /// <summary>
    /// Mirrors a registry bool stored at InputManager.EnableXBoxControllerRegistryPath.
    /// </summary>
    private void UpdateControlScheme()
    {
        controlSchemeToggle.State = Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>(InputManager.EnableXBoxControllerRegistryPath);
    }

    #region Options Callbacks

    /// <summary>
    /// Writes the registry at once and only informs the user that a restart is needed; OnHide's
    /// cancel branch does not revert this value.
    /// </summary>
    private void OnToggleControlScheme(GameObject obj)
    {
        Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(InputManager.EnableXBoxControllerRegistryPath, controlSchemeToggle.State);
        SingletonManager.Get<RequesterPanel>().Display("%ControlSchemeChangedRestart", null, RequesterPanel.ButtonsMode.OK, "%RequesterPanelTitle");
    }

    /// <summary>
    /// Service events only mark the panel dirty, and the redraw happens in RefreshContent.
    /// </summary>
    private void OnGameResolutionChanged()
    {
        NeedRefresh = true;
    }

    private void OnVSyncChanged()
    {
        NeedRefresh = true;
    }

    /// <summary>
    /// Callers apply their change before calling this and pass a callback that reverts it when the
    /// answer is No.
    /// </summary>
    private void AskResolutionChangeConfirmation(RequesterPanel.ResultEventHandler onConfirm = null)
    {
        requesterPanel.Display("%ResolutionChangeConfirmMessage", onConfirm, RequesterPanel.ButtonsMode.YesNo,
                               "%ResolutionChangeConfirmTitle", 10f);
    }

    /// <summary>
    /// Keyboard and mouse changes wait for the refresh loop, while gamepad changes redraw only the
    /// five volume widgets right away.
    /// </summary>
    private void OnAudioVolumesChanged()
    {
        // None of the controls of the gamepad trigger this change (longpress + or -, left controller stick)
        if (inputManager.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            NeedRefresh = true;
        }
        else
        {
            UpdateMasterVolumeDisplay();
            UpdateBGMVolumeDisplay();
            UpdateAmbianceVolumeDisplay();
            UpdateSFXVolumeDisplay();
            UpdateGUIVolumeDisplay();
        }
    }

    /// <summary>
    /// On gamepad, OnSelectResolution(null) applies the highlighted resolution and mode, then saves
    /// and hides, either at once or from the confirmation callback.
    /// </summary>
    private void OnConfirmButtonClick(GameObject obj)
    {
        // If we are in keyboard, we simply save and quit the panel.
        if (inputManager.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            SaveAndHide();
        }
        // Otherwise, we save the settings and apply them according to the A button depending on if we are on a resolution AND/OR a resolution mode.
        else
        {
            OnSelectResolution(null);
        }
    }

    /// <summary>
    /// The only place saveSettings becomes true, so OnHide takes the save branch only after this
    /// call.
    /// </summary>
    private void SaveAndHide()
    {
        saveSettings = true;
        Hide(false);
    }

    /// <summary>
    /// Leads to OnHide's cancel branch, which restores every value captured or saved earlier.
    /// </summary>
    private void OnCancelButtonClick(GameObject obj)
    {
        saveSettings = false;
        Hide(false);
    }

    /*
     * Resets the bindings from the control bindings panel.
     */
    private void OnResetButtonClick()
    {
        requesterPanel.Display("%ResetControlsConfirmMessage", OnControlsResetConfirm, RequesterPanel.ButtonsMode.YesNo,
                               "%ResetControlsConfirmTitle");
    }

    /// <summary>
    /// Only a Yes resets; the reset is written to the registry file immediately and does not wait
    /// for save or cancel.
    /// </summary>
    private void OnControlsResetConfirm(RequesterPanel.Result result)
    {
        if (result == RequesterPanel.Result.Yes)
        {
            ResetControlBindings();
        }
    }

    /**
     * Selects the resolution from the resolution dropdown.
     * With mouse : this method applies the no-borders resolution, then asks for the user to keep it
     * With gamepad : this updates the mode dropdown for the selected resolution
     **/
    private void OnSelectResolution(GameObject obj)
    {
        // A null obj is handled like a mouse click, which takes the apply path. A gamepad call
        // with an object only rebuilds the mode list for the highlighted resolution.
        if (obj == null                                                                     // Called without object
            || inputManager.CurrentControlScheme == ControlScheme.KeyboardMouse)            // Classic mouse interaction
        {
            GameResolution originalGameRes = gameResolutionManager.CurrentGameResolution;
            ScreenResolution originalRes = originalGameRes.ScreenResolution;
            // Indexes the available resolutions by the dropdown selection, in the same order used
            // to fill the dropdown.
            ScreenResolution res = gameResolutionManager.GetAvailableScreenResolutions()[resolutionDropList.SelectedItem];
            // No change: if we are in gamepad control, we simply save the settings and exit the ui.
            if (res.Width == originalRes.Width && res.Height == originalRes.Height)
            {
                // With keyboard and mouse an unchanged resolution does nothing.
                if (inputManager.CurrentControlScheme == ControlScheme.GamePad)
                {
                    OnSelectResolutionMode(null);
                    SaveAndHide();
                }
            }
            else
            {
                // New resolution settings
                GameResolution newRes = new GameResolution();
                newRes.ScreenResolution = res;
                newRes.Fullscreen = originalGameRes.Fullscreen;
                newRes.Mode = ResolutionMode.NoBorders;
                gameResolutionManager.SetGameResolution(newRes); // Do not save

                // Confirmation dialog
                AskResolutionChangeConfirmation(result =>
                {
                    if (result == RequesterPanel.Result.No)
                    {
                        gameResolutionManager.SetGameResolution(originalGameRes); // Do not save
                    }
                    if (inputManager.CurrentControlScheme == ControlScheme.GamePad)
                    {
                        OnSelectResolutionMode(null);
                        SaveAndHide();
                    }
                });
            }
        }
        else if (inputManager.CurrentControlScheme == ControlScheme.GamePad)
        {
            // Gamepad interaction
            // This will update the modes dropdown content to use new resolution mode list
            UpdateResolutionModeDropList();
        }
    }

    /// <summary>
    /// Applies availableModes[SelectedItem] unless it equals the current mode. Gamepad calls with
    /// an object are ignored, since on gamepad the mode is applied at confirm time through a null
    /// call.
    /// </summary>
    private void OnSelectResolutionMode(GameObject obj)
    {
        // Simply changes the resolution mode without asking for confirmation or taking focus away.
        if (obj == null || inputManager.CurrentControlScheme == ControlScheme.KeyboardMouse)
        {
            // Get current and new resolution mode
            ResolutionMode mode = availableModes[resolutionModeDropList.SelectedItem];
            ResolutionMode currentMode = gameResolutionManager.CurrentGameResolution.Mode;

            // No change? return
            if (mode == currentMode)
            {
                return;
            }

            // Set new resolution mode
            gameResolutionManager.SetResolutionMode(mode);
        }
    }

    /// <summary>
    /// Fullscreen is applied before asking, and a No sets back the value read before the change.
    /// </summary>
    private void OnToggleFullscreen(GameObject obj)
    {
        bool originalFullscreen = gameResolutionManager.CurrentGameResolution.Fullscreen;
        gameResolutionManager.SetFullscreen(fullscreenToggle.State);

        // Confirmation dialog
        AskResolutionChangeConfirmation(result =>
        {
            if (result == RequesterPanel.Result.No)
            {
                gameResolutionManager.SetFullscreen(originalFullscreen);
            }
        });
    }

    /*
     * Toggles the high-definition UI, asking for confirmation.
     * */
    private void OnToggleHighDefinitionUI(GameObject obj)
    {
        // Same apply-then-confirm pattern as fullscreen; on No the availability check runs again
        // so the toggle matches the restored flag.
        bool originalHighDefinitionUI = guiSettingsManager.HighDefinitionUI;
        guiSettingsManager.HighDefinitionUI = highDefinitionUIToggle.State;

        // Confirmation dialog
        AskResolutionChangeConfirmation(result =>
        {
            if (result == RequesterPanel.Result.No)
            {
                guiSettingsManager.HighDefinitionUI = originalHighDefinitionUI;
                UpdateHighDefinitionUIAvailability();
            }
        });
    }

    /// <summary>
    /// Applied without confirmation; the cancel branch of OnHide undoes it through
    /// RestoreSavedVSync.
    /// </summary>
    private void OnToggleVSync(GameObject obj)
    {
        gameResolutionManager.SetVSync(vSyncToggle.State);
    }

    /// <summary>
    /// Slider values are in display units: they are rounded half away from zero, then divided by
    /// the multiplier. With a multiplier of 10, a slider at 2.5 becomes 3, then 0.3.
    /// </summary>
    private void OnMasterVolumeSliderDrag()
    {
        audioVolumeManager.SetMasterVolume(GenericUtilities.RoundHalfAwayFromZero(masterVolSlider.CurrentValue) / displayedVolumeMultiplier);
    }

    private void OnBGMVolumeSliderDrag()
    {
        audioVolumeManager.SetBGMVolume(GenericUtilities.RoundHalfAwayFromZero(bgmVolSlider.CurrentValue) / displayedVolumeMultiplier);
    }

    private void OnAmbianceVolumeSliderDrag()
    {
        audioVolumeManager.SetAmbianceVolume(GenericUtilities.RoundHalfAwayFromZero(ambianceVolSlider.CurrentValue) / displayedVolumeMultiplier);
    }

    private void OnSFXVolumeSliderDrag()
    {
        audioVolumeManager.SetSFXVolume(GenericUtilities.RoundHalfAwayFromZero(sfxVolSlider.CurrentValue) / displayedVolumeMultiplier);
    }

    private void OnGUIVolumeSliderDrag()
    {
        audioVolumeManager.SetGUIVolume(GenericUtilities.RoundHalfAwayFromZero(guiVolSlider.CurrentValue) / displayedVolumeMultiplier);
    }

    #endregion

    private delegate void OnResolutionChangeCancel();

    #region Control bindings

    /// <summary>
    /// Collects registry keys under the base path plus "Default", keyed by their last path segment;
    /// keys under the base path plus "KBL_" and the layout name then replace or add entries with
    /// the same short name. Each resolved value is split on spaces into at most two slots, padded
    /// with empty strings. A path whose first or second token is a deletion key is left out of the
    /// dictionary but stays in controlRegistryPaths.
    /// </summary>
    private void BuildControlsBindingsDictionary()
    {
        // Get control registry paths
        Dictionary<StaticString, StaticString> keyboardBindings = Cyrotor.Unity.Framework.Application.Registry.FindAllKeys(key => key.ToString().StartsWith(InputManager.KeyboardControlsBaseRegistryPath + "Default"))
                                                                            .ToDictionary<StaticString, StaticString, StaticString>(path => new StaticString(path.ToString().Substring(path.ToString().LastIndexOf('/') + 1)), path => path);

        // Overwrite with user settings
        string keyboardName = "KBL_" + (inputManager as InputManager).KeyboardLayoutName;
        IEnumerable<StaticString> userKeyboardBindings = Cyrotor.Unity.Framework.Application.Registry.FindAllKeys(key => key.ToString().StartsWith(InputManager.KeyboardControlsBaseRegistryPath + keyboardName));
        foreach (StaticString userKeyboardBinding in userKeyboardBindings)
        {
            // For example, a user key ending "/Jump" replaces the default key ending "/Jump",
            // since both shorten to "Jump".
            StaticString key = new StaticString(userKeyboardBinding.ToString().Substring(userKeyboardBinding.ToString().LastIndexOf('/') + 1));
            if (keyboardBindings.ContainsKey(key))
            {
                keyboardBindings[key] = userKeyboardBinding;
            }
            else
            {
                keyboardBindings.Add(key, userKeyboardBinding);
            }
        }

        // From this, get paths
        controlRegistryPaths = keyboardBindings.Values.ToArray();

        // Transform the binding value to get the list of control bindings (paths and values)
        controlRegistryPathsAndBindings.Clear();
        foreach (StaticString controlRegistryPath in controlRegistryPaths)
        {
            // Get bindings values
            List<string> bindings = new List<string>();
            string binding = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(controlRegistryPath);
            // Traces: "W Up" gives ["W", "Up"], "W" gives ["W", ""], and an empty value splits to
            // [""] and gives ["", ""]. "Escape" or "W Escape" skips the control, and tokens after
            // the second are ignored.
            string[] splitBinding = binding.Split(' ');
            bool hasBeenDeleted = false;

            // Iterate over bindings values (2 values max)
            for (int bindingIndex = 0; bindingIndex < 2 && !hasBeenDeleted; bindingIndex++)
            {
                // Value is overriden
                if (splitBinding.Length > bindingIndex)
                {
                    int deletionIndex = Array.IndexOf<string>(DeletionKeys, splitBinding[bindingIndex]);
                    // If a deletion key is set, do not show in options panel
                    if (deletionIndex >= 0)
                    {
                        hasBeenDeleted = true;
                    }
                    else
                    {
                        bindings.Add(splitBinding[bindingIndex]);
                    }
                }
                // Or we add an empty string
                else
                {
                    bindings.Add(string.Empty);
                }
            }

            // Add all control bindings in controlRegistryPathsAndBindings
            if (hasBeenDeleted)
            {
                continue;
            }
            controlRegistryPathsAndBindings.Add(controlRegistryPath, bindings);
        }
    }

    /// <summary>
    /// Clears the cached inputs, then joins each list with a space and trims. For example, ["W",
    /// ""] saves as "W", and ["", "Up"] saves as "Up", which the next build reads into the first
    /// slot. Only values that differ from the registry are rewritten.
    /// </summary>
    private void SaveControlsBindings()
    {
        inputManager.ClearCachedInputs();
        foreach (KeyValuePair<StaticString, List<string>> elt in controlRegistryPathsAndBindings)
        {
            StaticString controlRegistryPath = elt.Key;
            string oldValue = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(controlRegistryPath);
            string newValue = string.Join(" ", elt.Value.ToArray()).Trim();
            // If the value must change, then rewrite it
            if (newValue != oldValue)
            {
                Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(controlRegistryPath, newValue);
            }
        }
    }

    /// <summary>
    /// Per-row callback from RefreshChildrenIList; the line receives this panel so it can call
    /// ChangeControlBinding back.
    /// </summary>
    private void RefreshControlBinding(AgeTransform tableItem, KeyValuePair<StaticString, List<string>> registryPathAndBindings, int index)
    {
        // Refresh data
        ControlBindingLine controlBindingLine = tableItem.GetComponent<ControlBindingLine>();
        controlBindingLine.RefreshContent(registryPathAndBindings.Key, registryPathAndBindings.Value, this);
    }

    /*
     * Resets controls bindings by getting the key paths and replacing them with empty strings.
     */
    private void ResetControlBindings()
    {
        // Resets to default keymap file
        Diagnostics.Assert(controlRegistryPaths != null);
        // Empties every resolved path, including user-layout and hidden ones, then exports the
        // registry file, reloads it, rebuilds the dictionary and redraws. Requires OnShow to have
        // filled controlRegistryPaths.
        for (int bindingIndex = 0; bindingIndex < controlRegistryPaths.Length; bindingIndex++)
        {
            Cyrotor.Unity.Framework.Application.Registry.SetValue<string>(controlRegistryPaths[bindingIndex], string.Empty);
        }
        // Exports the registry to update its saved values.
        Cyrotor.Unity.Framework.Application.Registry.Export(Cyrotor.Unity.Framework.Application.RegistryFilePath);
        // Only then we load the registry to keep the changes and use them.
        Cyrotor.Unity.Framework.Application.LoadRegistry();

        // Refresh display
        BuildControlsBindingsDictionary();
        RefreshContent();
    }

    #endregion

    #region Volumes

    /// <summary>
    /// Converts a service volume to display units. With a multiplier of 10, a volume of 0.25 gives
    /// 2.5, so the label shows "3" (half away from zero) while the slider holds 2.5.
    /// </summary>
    private void UpdateVolumeDisplay(AgeControlSlider slider, AgePrimitiveLabel valueLabel, float volume)
    {
        float displayedVolume = volume * displayedVolumeMultiplier;
        valueLabel.Text = GenericUtilities.RoundHalfAwayFromZero(displayedVolume).ToString();
        slider.CurrentValue = displayedVolume;
    }

    #endregion

    /*
     * Updates high-definition UI toggle availability.
     * */
    private void UpdateHighDefinitionUIAvailability()
    {
        // CanUseHighDefinitionUI fills errors, and the first localized message becomes the
        // disabled toggle's tooltip.
        List<GuiError> errors = new List<GuiError>();
        if (guiSettingsManager.CanUseHighDefinitionUI(errors))
        {
            highDefinitionUIToggle.AgeTransform.Enable = true;
            highDefinitionUIToggle.AgeTransform.AgeTooltip.Content = string.Empty;
        }
        else
        {
            highDefinitionUIToggle.AgeTransform.Enable = false;
            highDefinitionUIToggle.AgeTransform.AgeTooltip.Content = GuiError.FirstLocalizedMessage(errors);
        }

        // But ensure the toggle is checked if it should be
        guiSettingsManager.HighDefinitionUI &= guiSettingsManager.CanUseHighDefinitionUI(null);
        highDefinitionUIToggle.State = guiSettingsManager.HighDefinitionUI;
    }

    #region Escape Behavior

    /*
     * Upon pressing escape, unselect the current element and apply the base escape behavior
     * when no control has focus, with the gamepad, or with keyboard and mouse while the panel is visible.
     * */
    public override void OnEscapeBehavior()
    {
        if (AgeManager.Instance.FocusedControl == null
            || inputManager.CurrentControlScheme == ControlScheme.GamePad
            || (inputManager.CurrentControlScheme == ControlScheme.KeyboardMouse && this.IsVisible))
        {
            // Fetched lazily on the first escape and then reused.
            if (this.selectableManager == null)
            {
                this.selectableManager = SingletonManager.Get<SelectableManager>();
            }
            Selectable selectedElement = this.selectableManager.GetCurrentCategorySelectedElement();
            // Unselect the current element if any is selected
            if (selectedElement != null)
            {
                selectedElement.OnUnselect();
            }
            // Base escape runs after any selected element has been unselected.
            base.OnEscapeBehavior();
        }
    }

    #endregion

    #region Gamepad Options Panel Buttons

    /// <summary>
    /// Polled every frame, but acts only while visible and on gamepad: MenuBack confirms through
    /// the save path and MenuBackSecondary opens the reset prompt. The null check covers frames
    /// before OnLoad assigns inputManager.
    /// </summary>
    private void Update()
    {
        if (IsVisible && inputManager != null && inputManager.CurrentControlScheme == ControlScheme.GamePad)
        {
            if (inputManager.GetControlDown(Control.MenuBack))
            {
                OnConfirmButtonClick(null);
            }
            else if (inputManager.GetControlDown(Control.MenuBackSecondary))
            {
                OnResetButtonClick();
            }
        }
    }

    #endregion
}
