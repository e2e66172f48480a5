/*
 * Selecting this runs the base selection, then triggers the assigned MerchantPanel's sell-switch
 * button handler.
 */
using UnityEngine;

public class MerchantSellInventorySelectable : AGESelectable
{
    [SerializeField]
    private MerchantPanel merchantPanel;

    public override void OnSelect(bool silent = false)
    {
        base.OnSelect(silent);
        this.merchantPanel.OnSwitchSellButtonClick();
    }
}
