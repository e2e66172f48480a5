/*
 * Selecting a category entry tells the construction panel to show that category index and
 * publishes the entry's x position for module entries to align to. The panel is fetched only under
 * the mouse scheme, after the base Start. Otherwise the panel stays null and selecting only stores
 * the position.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using UnityEngine;
using GameUI.Scripts;

public class ConstructibleModuleCategorySelectable : AGESelectable
{
	[SerializeField]
	private int moduleCategoryIndex;

	private ConstructionPanel constructionPanel;

	protected override IEnumerator Start()
	{
		yield return base.StartCoroutine(base.Start());
		IInputService inputManager = Services.GetService<IInputService>();
		if (inputManager.CurrentControlScheme == ControlScheme.Mouse)
		{
			this.constructionPanel = SingletonManager.Get<ConstructionPanel>(true);
		}
		yield break;
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		if (this.constructionPanel != null)
		{
			this.constructionPanel.SelectCategoryByIndex(this.moduleCategoryIndex);
		}
		// Written to a static field that ConstructibleModuleSelectable reads for its x position.
		ConstructibleModuleSelectable.CategoryXPosition = this.Get2DPosition().x;
	}
}
