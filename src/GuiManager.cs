/*
 * Game-level GUI manager that also registers itself as the GUI settings service and owns the
 * high-definition UI switch. BindServices waits frame by frame for the resolution service before
 * it registers and restores the saved setting, because both steps query that service. The
 * HighDefinitionUI setter refuses HD below 1920×1080. It forwards the change to the AgeManager, or
 * sets the static flag when there is no manager. SaveCurrentGameResolution stores the current flag
 * under the registry key, and InitModal installs the game's modal manager as the one GuiModalPanel
 * uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

[Serializable]
public class GuiManager : Cyrotor.Unity.Gui.GuiManager, IService, IGuiSettingsService
{

        #region Fields
    public static readonly string ResolutionTooSmall = "HighDefinitionUI_ResolutionTooSmall";

    /// <summary>
    /// Registry key that holds the saved high-definition UI choice.
    /// </summary>
    readonly StaticString RegistryHighDefinitionUIKey = "Settings/GUI/HighDefinitionUI";

    /// <summary>
    /// Minimum resolution width in high definition mode.
    /// </summary>
    public static readonly int MinimumResolutionWidthForHighDefinitionUI = 1920;
    /// <summary>
    /// Minimum resolution height in high definition mode.
    /// </summary>
    public static readonly int MinimumResolutionHeightForHighDefinitionUI = 1080;
    #endregion

    #region Background Rendering
    public AgeRenderer BackgroundRenderer;
    #endregion


    #region Properties
    public bool HighDefinitionUI
    {
        get { return AgeUtils.HighDefinition; }
        set
        {
            // Assigning the current value does nothing. A request for true becomes false when the
            // resolution is too small, so on a 1600×900 display an active HD mode is switched off,
            // and a request to turn it on switches it off.
            if (AgeUtils.HighDefinition != value)
            {
                // We can't enable HD mode if the resolution is too small.
                value &= this.CanUseHighDefinitionUI();

                if (this.AgeManager != null)
                {
                    this.AgeManager.SwitchHighDefinition(value);
                }
                else
                {
                    Diagnostics.LogError("Can't switch high definition (switch: '{0}') because the age manager is null.", value);

                    // Use global static definitively for late usage.
                    AgeUtils.HighDefinition = value;
                }
            }
        }
    }
        #endregion

        #region Methods

        public static Texture2D GetTransparentTexture()
        {
            return global::AgeManager.Instance.FindDynamicTexture("transparent", false);
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            // Polls once per frame with no timeout until the resolution service exists.
            while (Services.GetService<IGameResolutionService>() == null)
            {
                yield return null;
            }

            // Then we can bind our preferences and turn on the HD UI if needed.
            Services.AddService<IGuiSettingsService>(this);
            RestoreSavedHighDefinitionUI();
        }

        public void RestoreSavedHighDefinitionUI()
        {
            bool highDefinitionUI;
            // A saved choice wins, but the setter still clamps it to the resolution. Without a
            // saved choice, HD is on exactly when the display allows it.
            if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(this.RegistryHighDefinitionUIKey, out highDefinitionUI))
            {
                this.HighDefinitionUI = highDefinitionUI;
            }
            else
            {
                this.HighDefinitionUI = this.CanUseHighDefinitionUI();
            }
        }

        public void SaveCurrentGameResolution()
        {
            Cyrotor.Unity.Framework.Application.Registry.SetValue(this.RegistryHighDefinitionUIKey, this.HighDefinitionUI);
        }

        public bool CanUseHighDefinitionUI(List<GuiError> guiErrors = null)
        {
            // Check for minimum resolution for high definition.
            var gameResolutionService = Services.GetService<IGameResolutionService>();
            var currentResolution = gameResolutionService.GetCurrentDisplayResolution();
            // Both dimensions must meet the minimum. 2560×1080 passes, while 1920×1000 fails and
            // reports "1920x1000".
            if (currentResolution.Width < MinimumResolutionWidthForHighDefinitionUI || currentResolution.Height < MinimumResolutionHeightForHighDefinitionUI)
            {
                GuiError.Add(guiErrors, ResolutionTooSmall, currentResolution.Width + "x" + currentResolution.Height);
                return false;
            }

            return true;
        }

    protected override void InitModal()
    {
        // Builds the modal manager with the blur components and shares it through GuiModalPanel's
        // static property.
        this.modalManager = new GuiModalManager();
        this.modalManager.Init(this.blurComponents);
        GuiModalPanel.GuiModalManager = modalManager;
    }
        #endregion
}
