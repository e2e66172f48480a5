/*
 * Game cursor manager that switches to the dungeon cursor once its services are bound. It stops
 * cursor updates whenever the current control scheme is anything other than mouse and keyboard.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections;

public class CursorManager : Cyrotor.Unity.View.CursorManager
{
	private IInputService inputManager;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		// Runs only after the base coroutine has finished binding, so the cursor change happens
		// with services available.
		ChangeCursor(typeof(DungeonCursor));
	}

	protected override bool ShouldUpdate()
	{
		// The input service is looked up lazily and retried on each call until found; while it is
		// still null, the base rule alone decides.
		if (inputManager == null)
		{
			inputManager = Services.GetService<IInputService>();
		}
		if ((inputManager != null) && (inputManager.CurrentControlScheme != ControlScheme.MouseKeyboard))
		{
			return false;
		}
		return base.ShouldUpdate();
	}
}
