/*
 * A selectable that scrolls its scroll view by a fixed step per call, using the first child scroll
 * view when none is assigned.
 */
using UnityEngine;

public class AGEScrollViewSelectable : AGESelectable
{
	[SerializeField]
	private AgeControlScrollView scrollView;

	[SerializeField]
	private float scrollValue = 0.01f;

	protected override void Awake()
	{
		base.Awake();
		if (this.scrollView == null)
		{
			this.scrollView = base.GetComponentInChildren<AgeControlScrollView>();
		}
	}

	public void Scroll(int direction)
	{
		if (this.scrollView != null)
		{
			// The sign of direction picks the way; for example, direction -2 with the default step
			// 0.01 sends a wheel delta of -0.02.
			this.scrollView.MouseWheel(this.scrollValue * ((float)direction * 1f));
		}
	}
}
