/*
 * Construction-mode pane for the Module category that, while shown, polls input each frame. Cancel
 * returns the selection to RoomForMove, and ConstructionToggle switches it to BuildMenu. OnShow
 * starts the loop after the base show, and OnHide ends it by clearing doUpdate.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ConstructionModeDestructionPane : GuiPanel
{
    // Properties
    public AgeTransform DestructionIcon
    {
        get
        {
            return this.destructionIcon;
        }
    }
    // Fields
    [SerializeField]
    private AgeTransform destructionIcon;

    private bool doUpdate;
    private IInputService inputService;
    private SelectableManager selectableManager;

    // Messages
    protected override void Awake()
    {
        base.Awake();

        this.inputService = Services.GetService<IInputService>();
        this.selectableManager = SingletonManager.Get<SelectableManager>();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.doUpdate = false;

        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        this.doUpdate = true;
        this.StartCoroutine(this.UpdateLoop());
    }

    private IEnumerator UpdateLoop()
    {
        while (this.doUpdate)
        {
            if (this.selectableManager.CurrentCategory.Category == SelectionCategory.Module)
            {
                // Input is ignored during show or hide transitions so one press cannot switch the
                // category mid-animation.
                if (this.inputService.GetControlDown(Control.Cancel) && !this.IsShowing && !this.IsHiding)
                {
                    this.selectableManager.SetCategory(SelectionCategory.RoomForMove);
                }
                else if (this.inputService.GetControlDown(Control.ConstructionToggle) && !this.IsShowing && !this.IsHiding)
                {
                    this.selectableManager.SetCategory(SelectionCategory.BuildMenu);
                }
            }

            yield return null;
        }
    }
}
