/*
 * Lets a gamepad drive a slider. Selecting it simulates entering and pressing the slider, and
 * unselecting releases and leaves it. While it is selected, each frame in which the next or
 * previous control is held drags the slider right or left by padDragValue.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

[RequireComponent(typeof(AgeControlSlider))]
public class AGESliderSelectable : AGESelectable
{
	[SerializeField]
	private float padDragValue;

	private IInputService inputService;

	private AgeControlSlider slider;

	private bool doUpdate;

	protected override void Awake()
	{
		base.Awake();
		this.slider = base.GetComponent<AgeControlSlider>();
		this.inputService = Services.GetService<IInputService>();
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		this.doUpdate = true;
		this.slider.MouseEnter(Vector2.zero);
		// The press is held for the whole selection, so the MouseDrag calls in Update act as a
		// drag.
		this.slider.MouseDown(default(AgeMouseEventData));
	}

	public override void OnUnselect()
	{
		base.OnUnselect();
		this.doUpdate = false;
		this.slider.MouseUp(default(AgeMouseEventData));
		this.slider.MouseLeave(Vector2.zero);
	}

	private void Update()
	{
		if (this.doUpdate)
		{
			// Checks whether the control is held, not a fresh press, so the slider keeps moving
			// every frame the control is down.
			if (this.inputService.GetControl(Control.UINext))
			{
				this.slider.MouseDrag(Vector2.right * this.padDragValue);
			}
			else if (this.inputService.GetControl(Control.UIPrevious))
			{
				this.slider.MouseDrag(Vector2.right * -this.padDragValue);
			}
		}
	}
}
