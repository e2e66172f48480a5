/*
 * A module entry whose 2D x position comes from the category entry selected last, so navigation
 * sees all modules in that column. Confirming selects the module item and moves selection to the
 * room-for-build category.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;

public class ConstructibleModuleSelectable : AGESelectable
{
	[SerializeField]
	private int moduleCategoryIndex;

	/// <summary>
	/// Shared by all instances; only the category entry's OnSelect writes it, and it is 0 before
	/// that.
	/// </summary>
	public static float CategoryXPosition;

	private ConstructibleModuleItem modulePanel;

	protected override IEnumerator Start()
	{
		yield return base.StartCoroutine(base.Start());
		this.modulePanel = base.GetComponent<ConstructibleModuleItem>();
		yield break;
	}

	public override void Confirm(Control confirmedControl)
	{
		base.Confirm(confirmedControl);
		this.modulePanel.Select();
		base.GetManager().SetCategory(SelectionCategory.RoomForBuild, -1, false);
	}

	public override Vector2 Get2DPosition()
	{
		Vector2 vector = base.Get2DPosition();
		return new Vector2(ConstructibleModuleSelectable.CategoryXPosition, vector.y);
	}
}
