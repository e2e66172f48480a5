/*
 * Logs input every frame: each key code pressed this frame when monitorKeys is on, each listed
 * axis with its value when nonzero, and each listed button pressed this frame.
 */
using UnityEngine;

public class InputTester : MonoBehaviour
{
	[SerializeField]
	private bool monitorKeys;

	[SerializeField]
	private string[] axes;

	[SerializeField]
	private string[] buttons;

	private void Update()
	{
		if (this.monitorKeys)
		{
			// Walks every KeyCode value each frame, so this check costs more than the axis and
			// button lists.
			foreach (KeyCode key2 in GenericUtilities.GetEnumValues<KeyCode>())
			{
				if (Input.GetKeyDown(key2))
				{
					UnityEngine.Debug.Log(key2);
				}
			}
		}
		foreach (string axisName in this.axes)
		{
			float axis = Input.GetAxis(axisName);
			if (axis != 0f)
			{
				UnityEngine.Debug.Log(axisName + "=" + axis);
			}
		}
		foreach (string buttonName in this.buttons)
		{
			if (Input.GetButtonDown(buttonName))
			{
				UnityEngine.Debug.Log(buttonName);
			}
		}
	}
}
