/*
 * Lets a gamepad cycle a drop-down list while the list holds selection. OnSelect and OnUnselect
 * toggle a flag, and each frame Update polls the input service for a fresh press of the UI next or
 * previous control and steps the list forward or back by one.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

[RequireComponent(typeof(AgeControlDropListInput))]
public class AGEDropListSelectable : AGESelectable
{
	private AgeControlDropListInput dropList;

	/// <summary>
	/// True only between OnSelect and OnUnselect, so unselected lists ignore the next and previous
	/// controls.
	/// </summary>
	private bool doUpdate;

	private IInputService inputService;

	protected override void Awake()
	{
		base.Awake();
		this.dropList = base.GetComponent<AgeControlDropListInput>();
		this.inputService = Services.GetService<IInputService>();
	}

	public override void OnSelect(bool silent = false)
	{
		base.OnSelect(silent);
		this.doUpdate = true;
	}

	public override void OnUnselect()
	{
		base.OnUnselect();
		this.doUpdate = false;
	}

	private void Update()
	{
		if (this.doUpdate)
		{
			if (this.inputService.GetControlDown(Control.UINext))
			{
				this.dropList.SelectNext();
			}
			else if (this.inputService.GetControlDown(Control.UIPrevious))
			{
				this.dropList.SelectPrevious();
			}
		}
	}
}
