/*
 * Base for selectables placed in the 3D world, shown through a sprite animation marker. Displaying
 * plays the marker. Hiding plays the "Unselected" state for one frame, then stops the marker.
 * Select, unselect and confirm drive its IsSelected flag and OnConfirm trigger.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public abstract class GameSelectable : Selectable
{
	[SerializeField]
	protected SpriteAnimationRuntime2 markerAnim;

	protected GameSelectable()
	{
	}

	public override void SetDisplay(bool display)
	{
		base.SetDisplay(display);
		if (display)
		{
			this.markerAnim.Play(true);
		}
		else if (!this.isBeingDestroyed)
		{
			// No hide coroutine is started while the object is being destroyed.
			base.StartCoroutine(this.HideCoroutine());
		}
	}

	private IEnumerator HideCoroutine()
	{
		this.markerAnim.Animator.Play("Unselected");
		// One frame passes so the unselected state is applied before the animation stops.
		yield return null;
		this.markerAnim.Stop(true);
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		this.markerAnim.SetBool(SpriteAnimationBool.IsSelected, true);
	}

	public override void OnUnselect()
	{
		base.OnUnselect();
		this.markerAnim.SetBool(SpriteAnimationBool.IsSelected, false);
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		this.markerAnim.Trigger(SpriteAnimationTrigger.OnConfirm, true, true);
	}

	public override Vector2 Get2DPosition()
	{
		// World x and z, both negated, become the 2D point; for example, world (3, 0, 5) gives
		// (-3, -5).
		return new Vector2(-base.transform.position.x, -base.transform.position.z);
	}
}
