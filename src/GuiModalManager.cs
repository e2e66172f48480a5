/*
 * Modal manager type that adds nothing to the behaviour of its framework base.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class GuiModalManager : Cyrotor.Unity.Gui.GuiModalManager
{
}
