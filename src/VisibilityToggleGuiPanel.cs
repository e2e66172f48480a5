/*
 * Keeps a toggle control in step with the panel: it is switched on once showing finishes and off
 * once hiding finishes, and a missing toggle is ignored.
 */
using System.Collections;
using UnityEngine;

public class VisibilityToggleGuiPanel : GuiPanel
{
	[SerializeField]
	private AgeControlToggle visibilityToggle;

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.visibilityToggle != null)
		{
			this.visibilityToggle.State = true;
		}
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		if (this.visibilityToggle != null)
		{
			this.visibilityToggle.State = false;
		}
		yield break;
	}
}
