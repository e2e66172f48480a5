/*
 * Transfer button for one hero: Bind sets the hero as the button's activation data and
 * callbackClient as the object it notifies, RefreshContent fills the small portrait and name, and
 * Unbind clears the hero.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TransferableHero : MonoBehaviour
{
	[SerializeField]
	private AgeControlButton transferButton;

	[SerializeField]
	private AgePrimitiveImage portrait;

	[SerializeField]
	private AgePrimitiveLabel title;

	public Hero BoundHero { get; private set; }

	public void Bind(Hero hero, GameObject callbackClient)
	{
		this.BoundHero = hero;
		// The hero travels as the button's data object, so the activation callback receives the
		// hero itself.
		this.transferButton.OnActivateDataObject = this.BoundHero;
		this.transferButton.OnActivateObject = callbackClient;
	}

	/// <summary>
	/// Requires a bound hero; the title is set only when a GUI element exists for the hero's config
	/// name.
	/// </summary>
	public void RefreshContent()
	{
		IGuiPanelHelper service = Services.GetService<IGuiService>().GuiPanelHelper;
		GuiElement icon;
		if (service.TryGetGuiElement(this.BoundHero.Config.Name, out icon))
		{
			Texture2D image;
			if (service.TryGetTextureFromIcon(icon, GuiPanel.IconSize.Small, out image))
			{
				this.portrait.Image = image;
			}
			this.title.Text = this.BoundHero.LocalizedName;
		}
	}

	/// <summary>
	/// The callback object set by Bind is left in place; only the hero data is cleared.
	/// </summary>
	public void Unbind()
	{
		this.transferButton.OnActivateDataObject = null;
		this.BoundHero = null;
	}
}
