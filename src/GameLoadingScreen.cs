/*
 * Loading screen that hides the end-of-level panel, if one is registered, once the base show has
 * finished, and then shows its own loading panel.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

public class GameLoadingScreen : GuiScreen
{
	[SerializeField]
	private LoadingPanel loadingPanel;

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);

		EndLevelPanel endLevelPanel = SingletonManager.Get<EndLevelPanel>(true);
		if (endLevelPanel != null)
		{
			endLevelPanel.Hide(false);
		}

		this.loadingPanel.Show();
	}
}
