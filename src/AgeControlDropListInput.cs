/*
 * Drop list that ignores mouse enter, up and down under the gamepad scheme; there a press advances
 * to the next item instead. SelectNext and SelectPrevious step the selected index with wraparound.
 * Each then notifies the configured selection object by message.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AgeControlDropListInput : AgeControlDropList
{
	private IInputService inputService;

	protected override void Awake()
	{
		base.Awake();
		this.inputService = Services.GetService<IInputService>();
	}

	public override void MouseEnter(Vector2 cursor)
	{
		if (this.inputService.CurrentControlScheme != ControlScheme.Gamepad)
		{
			base.MouseEnter(cursor);
		}
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (this.inputService.CurrentControlScheme != ControlScheme.Gamepad)
		{
			base.MouseUp(mouseEventData);
		}
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		if (this.inputService.CurrentControlScheme != ControlScheme.Gamepad)
		{
			base.MouseDown(mouseEventData);
		}
		else
		{
			this.SelectNext();
		}
	}

	public void SelectNext()
	{
		// Wraps at the end; for example, with 3 items, index 2 goes to 0.
		if (base.SelectedItem < base.ItemTable.Length - 1)
		{
			base.SelectedItem++;
		}
		else
		{
			base.SelectedItem = 0;
		}
		if (this.OnSelectionObject && !string.IsNullOrEmpty(this.OnSelectionMethod))
		{
			// RequireReceiver makes Unity log an error if the target has no method of that name.
			this.OnSelectionObject.SendMessage(this.OnSelectionMethod, base.gameObject, SendMessageOptions.RequireReceiver);
		}
	}

	public void SelectPrevious()
	{
		if (base.SelectedItem > 0)
		{
			base.SelectedItem--;
		}
		else
		{
			// Wraps at the start; for example, with 3 items, index 0 goes to 2.
			base.SelectedItem = base.ItemTable.Length - 1;
		}
		if (this.OnSelectionObject && !string.IsNullOrEmpty(this.OnSelectionMethod))
		{
			this.OnSelectionObject.SendMessage(this.OnSelectionMethod, base.gameObject, SendMessageOptions.RequireReceiver);
		}
	}
}
