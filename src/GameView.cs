/*
 * Static view that shows its serialized GUI screen on gaining focus and hides it on losing focus;
 * with no GUI service registered, only the base focus logic runs.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class GameView : View
{
	public GameView()
	{
		base.Static = true;
	}

	public override void Focus(bool focused)
	{
		base.Focus(focused);
		IGuiService service = Services.GetService<IGuiService>();
		if (service != null)
		{
			if (focused)
			{
				service.Show(this.screenName, new object[0]);
			}
			else
			{
				service.Hide(this.screenName);
			}
		}
	}

	[SerializeField]
	private string screenName;
}
