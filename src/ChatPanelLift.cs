/*
 * Chat panel type that adds nothing to the behaviour of ChatPanel.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class ChatPanelLift : ChatPanel
{
}
