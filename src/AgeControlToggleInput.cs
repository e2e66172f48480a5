/*
 * Lets a toggle report or take a hover state only when the current control scheme is not the
 * mouse. Under mouse control the getter returns false and the setter leaves the base state
 * unchanged. The input service is fetched on first use by either accessor and then reused.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class AgeControlToggleInput : AgeControlToggle
{
    private IInputService inputService;

    public AgeControlToggleInput()
    {
    }

    public override bool Hovered
    {
        get
        {
            if (this.inputService == null)
            {
                this.inputService = Services.GetService<IInputService>();
            }
            return this.inputService.CurrentControlScheme != ControlScheme.Mouse && base.Hovered;
        }
        protected set
        {
            if (this.inputService == null)
            {
                this.inputService = Services.GetService<IInputService>();
            }
            if (this.inputService.CurrentControlScheme != ControlScheme.Mouse)
            {
                base.Hovered = value;
            }
        }
    }
}
