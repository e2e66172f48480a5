/*
 * Declares an empty GuiPanel subclass; all behaviour comes from GuiPanel.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GamePausePanel : GuiPanel
{
}
