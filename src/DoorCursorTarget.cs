/*
 * Door hover target that shows a separate disabled cursor when exactly one hero is selected and
 * that hero carries a crystal. Otherwise it shows the normal hover cursor.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DoorCursorTarget : CursorTarget
{
	[SerializeField]
	private Texture2D hoverCursorTextureDisabled;

	[SerializeField]
	private Door door;

	/// <summary>
	/// Replaces the base enter handling entirely, so IsActive and base.OnCursorEnter are not
	/// consulted here; exit still uses the inherited handler.
	/// </summary>
	protected override void OnCursorEnter()
	{
		// Example: with two selected heroes, one holding a crystal, the count check fails and the
		// normal texture is used.
		if (Hero.SelectedHeroes.Count == 1 && Hero.SelectedHeroes[0].HasCrystal)
		{
			if (this.hoverCursorTextureDisabled != null)
			{
                this.guiManager.ChangeCursor(this.hoverCursorTextureDisabled, CursorMode.Auto);
            }
		}
		else if (this.hoverCursorTexture != null)
		{
            this.guiManager.ChangeCursor(this.hoverCursorTexture, CursorMode.Auto);
        }
	}
}
