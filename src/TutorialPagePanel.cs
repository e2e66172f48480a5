/*
 * Tutorial page that starts all modifiers on its transform once shown and resets them once hidden,
 * so each showing replays them from the start.
 */
using UnityEngine;
using System.Collections;

public class TutorialPagePanel : GuiPanel {

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.AgeTransform.StartAllModifiers(true, true);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
        this.AgeTransform.ResetAllModifiers(true, true);
    }

}
