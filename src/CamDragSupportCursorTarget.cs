/*
 * Cursor target that runs the base cursor-down handling, then reports the pressed button as an
 * in-game click-down event.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

public class CamDragSupportCursorTarget : CursorTarget
{
	protected override void OnCursorDown(MouseButton mouseButton)
	{
		base.OnCursorDown(mouseButton);
		IGameEventService service = Services.GetService<IGameEventService>();
		service.TriggerInGameClickDownEvent(mouseButton);
	}
}
