/*
 * Construction-mode pane that exposes its serialized heroes-panel icon transform to other code.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructionModeInitialPane : GuiPanel
{
    // Properties
    public AgeTransform HeroesPanelIcon
    {
        get
        {
            return this.heroesPanelIcon;
        }
    }

    // Fields
    [SerializeField]
    private AgeTransform heroesPanelIcon;
}
