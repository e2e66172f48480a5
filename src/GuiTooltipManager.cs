/*
 * Tooltip manager type that adds nothing to the behaviour of its framework base.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTooltipManager : Cyrotor.Unity.Gui.GuiTooltipManager
{
}
