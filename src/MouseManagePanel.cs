/*
 * While the module level-up toggle is on, the mouse cursor becomes the configured level-up
 * texture; when the toggle is off, the default cursor is restored through the GUI service.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class MouseManagePanel : GuiPanel
{
    [SerializeField]
    private AgeControlToggle moduleLevelUpToggle;

    [SerializeField]
    private Texture2D moduleLevelUpToggleCursorTexture;

    private void OnModuleLevelUpButtonClick()
    {
        IGuiService service = Services.GetService<IGuiService>();
        if (this.moduleLevelUpToggle.State)
        {
            service.ChangeCursor(this.moduleLevelUpToggleCursorTexture, CursorMode.Auto);
        }
        else
        {
            service.ChangeCursorToDefault();
        }
    }
}
