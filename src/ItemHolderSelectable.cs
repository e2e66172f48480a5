/*
 * Base for selectables that can receive an item. Subclasses decide what they accept; an optional
 * highlight is shown by SetHighlight and cleared on unregistering.
 */
using UnityEngine;

public abstract class ItemHolderSelectable : AGESelectable
{
	[SerializeField]
	private AgeTransform highlight;

	public abstract bool CanHoldItem(InventoryItem item);

	public void SetHighlight(bool show)
	{
		if (this.highlight != null)
		{
			this.highlight.Visible = show;
		}
	}

	public override void Unregister()
	{
		base.Unregister();
		this.SetHighlight(false);
	}
}
