/*
 * Selecting this switches the merchant panel to buying by calling its buy button click handler.
 */
using UnityEngine;

public class MerchantBuyInventorySelectable : AGESelectable
{
	[SerializeField]
	private MerchantPanel merchantPanel;

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		this.merchantPanel.OnSwitchBuyButtonClick();
	}
}
