/*
 * Chat panel type that adds nothing to the behaviour of ChatPanel.
 */
using Cyrotor;

public class ChatPanelVictory : ChatPanel
{
}
