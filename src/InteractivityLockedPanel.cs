/*
 * A panel type that adds nothing to GuiPanel.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class InteractivityLockedPanel : GuiPanel
{
}
