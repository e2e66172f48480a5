/*
 * Shows a text bubble over a game object's screen position and can hide it after a duration.
 */
using System.Collections;
using UnityEngine;


public class SituationDialogPanel : AutoCloseGuiPanel
{
	
	
	[SerializeField]
	private AgePrimitiveLabel textLabel;
	
	
	public void Display(string text, Transform tfm, float duration = -1f)
	{
		this.textLabel.Text = text;
		// An already visible dialog has its pending timed hide stopped and is hidden instantly
		// before it is shown again for the new target.
		if (base.IsVisible)
		{
			base.StopCoroutine("HideDialog");
			this.Hide(true);
		}
		base.GetComponent<GameToScreenPositionSync>().GameEntityTfm = tfm;
		this.Show(new object[0]);
		base.GetComponent<GameToScreenPositionSync>().UpdatePosition();
		// A negative duration, including the default -1, keeps the dialog up until something else
		// hides it.
		if (duration >= 0f)
		{
			base.StartCoroutine("HideDialog", duration);
		}
	}
	
	
	private IEnumerator HideDialog(float duration)
	{
		float closingTime = Time.time + duration;
		// Waits frame by frame until Time.time reaches the closing time, then clears the tracked
		// transform and hides.
		while (closingTime > Time.time)
		{
			yield return null;
		}
		base.GetComponent<GameToScreenPositionSync>().GameEntityTfm = null;
		this.Hide(false);
		yield break;
	}
}
