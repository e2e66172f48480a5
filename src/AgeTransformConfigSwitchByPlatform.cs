/*
 * Waits one frame at a time for the input and GUI-settings services to be registered. It then
 * applies, to the AgeTransform on the same object, the first config whose Platform is
 * BuildPlatform.NoSteam. Each bonus is added to the existing size or margin, scaled by 1.5 under
 * high-definition UI. Hiding the element also zeroes the parent's auto-resized width or height.
 * This runs once from Start.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

[Serializable]
public class PlatformAgeTfmConfig {
	public BuildPlatform Platform;
	public bool Visible;
	public float WidthBonus;
	public float HeightBonus;
	public float LeftMarginBonus;
	public float RightMarginBonus;
	public float TopMarginBonus;
	public float BottomMarginBonus;
}

public class AgeTransformConfigSwitchByPlatform : MonoBehaviour {
	[SerializeField]
	private PlatformAgeTfmConfig[] configs;

	private IEnumerator Start() {
		IInputService inputManager = null;
		while (inputManager == null) {
			inputManager = Services.GetService<IInputService>();
			yield return null;
		}
		IGuiSettingsService guiSettingsManager = null;
		while (guiSettingsManager == null) {
			guiSettingsManager = Services.GetService<IGuiSettingsService>();
			yield return null;
		}

		float guiScale = guiSettingsManager.HighDefinitionUI ? 1.5f : 1f;
		AgeTransform ageTfm = base.GetComponent<AgeTransform>();

		foreach (PlatformAgeTfmConfig ageTfmConfig in configs) {
			if (ageTfmConfig.Platform != BuildPlatform.NoSteam) { continue; }
			ageTfm.Visible = ageTfmConfig.Visible;
			// With HighDefinitionUI on, a HeightBonus of 10 adds 15 to Height.
			ageTfm.Width += ageTfmConfig.WidthBonus * guiScale;
			ageTfm.Height += ageTfmConfig.HeightBonus * guiScale;
			ageTfm.PixelMarginLeft += ageTfmConfig.LeftMarginBonus * guiScale;
			ageTfm.PixelMarginRight += ageTfmConfig.RightMarginBonus * guiScale;
			ageTfm.PixelMarginTop += ageTfmConfig.TopMarginBonus * guiScale;
			ageTfm.PixelMarginBottom += ageTfmConfig.BottomMarginBonus * guiScale;
			if (!ageTfmConfig.Visible) {
				AgeTransform ageParent = ageTfm.GetParent();
				if (ageParent != null) {
					if (ageParent.AutoResizeWidth) { ageParent.Width = 0f; }
					if (ageParent.AutoResizeHeight) { ageParent.Height = 0f; }
				}
			}
			// Stops at the first NoSteam entry, so any later NoSteam entries are ignored.
			yield break;				
		}
	}
}
