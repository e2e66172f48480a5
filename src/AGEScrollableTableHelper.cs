/*
 * Keeps a table's selected row in view under the gamepad scheme. Each child selection reports its
 * row. When that row falls outside the tracked viewport window, the scroll view is wheeled by the
 * row difference and the window's top row is shifted to match. Reset zeroes both tracked rows.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AGEScrollableTableHelper : MonoBehaviour
{
	public int ViewportRowCapacity;

	public AgeControlScrollView ScrollView;

	public float PadScrollValue = 0.125f;

	private int currentSelectedItemRow;

	private int upperDisplayedItemRow;

	private IInputService inputService;

	private void Awake()
	{
		if (this.ScrollView == null)
		{
			this.ScrollView = base.GetComponentInChildren<AgeControlScrollView>();
		}
	}

	public void OnChildSelected(AGESelectable selectable)
	{
		// The cast assumes that every selectable reporting here is an AGERowSelectable.
		int row = (selectable as AGERowSelectable).Row;
		if (this.inputService == null)
		{
			this.inputService = Services.GetService<IInputService>();
		}
		if (this.inputService.CurrentControlScheme == ControlScheme.Gamepad && row != this.currentSelectedItemRow)
		{
			if (row < this.upperDisplayedItemRow || row >= this.upperDisplayedItemRow + this.ViewportRowCapacity)
			{
				// Example: current row 5, new row 9, top row 2, capacity 4. Row 9 is at or past 6,
				// so rowDelta is -4, the wheel gets -0.5 and the top row becomes 6, which puts row
				// 9 at the bottom of the window.
				int rowDelta = this.currentSelectedItemRow - row;
				this.ScrollView.MouseWheel(this.PadScrollValue * (float)rowDelta);
				this.upperDisplayedItemRow -= rowDelta;
			}
			this.currentSelectedItemRow = row;
		}
	}

	public void Reset()
	{
		this.currentSelectedItemRow = 0;
		this.upperDisplayedItemRow = 0;
	}
}
