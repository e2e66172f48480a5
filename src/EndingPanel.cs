/*
 * Fades in the ending screen after a delay and lets the player dismiss it. Show resets both timers
 * from the serialized values and sets alpha to 0. Update first counts down timeBeforeFade, then
 * enables the panel and raises alpha over fadeDuration. Once the panel is enabled, Action_8 or the
 * continue button ends the ending.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EndingPanel : GuiPanel
{
    [SerializeField]
    private float timeBeforeFade;
    
    [SerializeField]
    private float fadeDuration;
    
    private float currentTimeBeforeFade;
    
    private float currentFadeDuration;
    
    private bool doUpdate;
    
    private IInputService inputService;
    
    public override void Show(params object[] parameters)
    {
        base.Show(parameters);
        if (this.inputService == null)
        {
            this.inputService = Services.GetService<IInputService>();
        }
        this.currentTimeBeforeFade = this.timeBeforeFade;
        this.currentFadeDuration = this.fadeDuration;
        // With no delay configured, the panel accepts input at once, but it stays transparent
        // until the fade runs.
        this.AgeTransform.Enable = this.currentTimeBeforeFade <= 0f;
        this.doUpdate = true;
        this.AgeTransform.Alpha = 0f;
    }
    
    public override void Hide(bool instant = false)
    {
        // Stops the timers. Show resets them from the serialized values the next time the panel is
        // displayed.
        this.doUpdate = false;
        base.Hide(instant);
    }
    
    private void OnClickContinue()
    {
        SingletonManager.Get<Ending>(true).Terminate();
    }
    
    private void Update()
    {
        if (base.IsVisible)
        {
            if (this.doUpdate)
            {
                if (this.currentTimeBeforeFade > 0f)
                {
                    this.currentTimeBeforeFade -= Time.deltaTime;
                    if (this.currentTimeBeforeFade <= 0f)
                    {
                        this.currentFadeDuration = this.fadeDuration;
                        this.AgeTransform.Enable = true;
                    }
                }
                else if (this.currentFadeDuration > 0f)
                {
                    this.currentFadeDuration -= Time.deltaTime;
                    // Alpha rises linearly with elapsed fade time, e.g. fadeDuration 2 with 0.5
                    // seconds left gives 1 - 0.25 = 0.75.
                    this.AgeTransform.Alpha = 1f - this.currentFadeDuration / this.fadeDuration;
                    if (this.currentFadeDuration <= 0f)
                    {
                        this.doUpdate = false;
                    }
                }
            }
            if (this.AgeTransform.Enable && this.inputService.GetControlDown(Control.Action_8))
            {
                this.OnClickContinue();
            }
        }
    }
}
