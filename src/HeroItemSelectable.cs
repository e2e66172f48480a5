/*
 * A selectable whose confirm does nothing while IsShipLocked is set.
 */
using Cyrotor.Unity.Framework;

public class HeroItemSelectable : AGESelectable
{
	public bool IsShipLocked { get; set; }

	public override void Confirm(Control confirmedControl)
	{
		if (!this.IsShipLocked)
		{
			base.Confirm(confirmedControl);
		}
	}
}
