/*
 * Switches the selection manager to a configured category and sub-category when this object's
 * AgeTransform becomes globally visible, and by default unsets it when the transform becomes
 * hidden. The component reacts to the transform's visibility-changed event, subscribed in Awake.
 * It compares the new state with the last state it saw, so events without a real change do
 * nothing.
 */
using Cyrotor;
using UnityEngine;

public class AGESelectableCategorySetter : MonoBehaviour
{
	[SerializeField]
	private SelectionCategory category;

	[SerializeField]
	private int subCategoryID = -1;

	[SerializeField]
	private bool debug;

	/// <summary>
	/// When false, hiding leaves the category in place.
	/// </summary>
	[SerializeField]
	private bool revertCategoryOnHide = true;

	private AgeTransform ageTfm;

	private bool previousVisibility;

	private SelectableManager selectableManager;

	private void Awake()
	{
		this.ageTfm = base.GetComponent<AgeTransform>();
		this.ageTfm.OnVisibilityChanged += new AgeTransform.VisibilityChangedHandler(this.OnVisibilityChanged);
		this.selectableManager = SingletonManager.Get<SelectableManager>(true);
		// The manager's debug flag turns logging on here too; a flag set locally is never turned
		// off.
		if (!this.debug && this.selectableManager.Debug)
		{
			this.debug = true;
		}
	}

	private void OnVisibilityChanged()
	{
		bool isVisible = this.ageTfm.IsGloballyVisible();
		if (!this.previousVisibility && isVisible)
		{
			if (this.debug)
			{
				Diagnostics.Log("[Selectable] {0} became visible, setting {1}/{2} selectable category", new object[]
				{
					base.name,
					this.category,
					this.subCategoryID
				});
			}
			this.selectableManager.SetCategory(this.category, this.subCategoryID, false);
		}
		else if (this.previousVisibility && !isVisible && this.revertCategoryOnHide)
		{
			if (this.debug)
			{
				Diagnostics.Log("[Selectable] {0} became invisible, reverting {1}/{2} selectable category", new object[]
				{
					base.name,
					this.category,
					this.subCategoryID
				});
			}
			this.selectableManager.UnsetCategory(this.category, this.subCategoryID);
		}
		// Recorded after each event, so the next event is compared against this state.
		this.previousVisibility = isVisible;
	}
}
