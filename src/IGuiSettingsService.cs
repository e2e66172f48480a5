/*
 * Gets or sets high-definition UI, checks whether it can be used (optionally collecting GuiError
 * entries), and saves or restores it.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGuiSettingsService : IService
{
    bool HighDefinitionUI { get; set; }

    bool CanUseHighDefinitionUI(List<GuiError> guiErrors = null);

    void RestoreSavedHighDefinitionUI();

    void SaveCurrentGameResolution();
}
