/*
 * Popup that plays its own modifiers on show and resets them on hide. While it is shown, a visible
 * game menu panel is disabled and then re-enabled on hide. Background texture loaders run once
 * when the panel loads.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class ShortcutsPanel : PopupMenuPanel
{
	
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		base.AgeTransform.StartAllModifiers(true, true);
		AgeTransform gameMenuPanelAgeTfm = SingletonManager.Get<GameMenuPanel>(true).GetComponent<AgeTransform>();
		// Only a visible game menu is changed, so a hidden one keeps its enable state.
		if (gameMenuPanelAgeTfm.Visible)
		{
			gameMenuPanelAgeTfm.Enable = false;
		}
		yield break;
	}
	
	
	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		base.AgeTransform.ResetAllModifiers(true, true);
		AgeTransform gameMenuPanelAgeTfm = SingletonManager.Get<GameMenuPanel>(true).GetComponent<AgeTransform>();
		if (gameMenuPanelAgeTfm.Visible)
		{
			gameMenuPanelAgeTfm.Enable = true;
		}
		yield break;
	}
	
	
	/// <summary>
	/// Parameterless entry point that performs a non-instant hide.
	/// </summary>
	public void Hide()
	{
		this.Hide(false);
	}
	
	
	[SerializeField]
	private DynamicTextureLoader[] backgroundsAutoLoaders;
	
	
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		for (int i = 0; i < this.backgroundsAutoLoaders.Length; i++)
		{
			this.backgroundsAutoLoaders[i].Load(null, false);
		}
		yield break;
	}
}
