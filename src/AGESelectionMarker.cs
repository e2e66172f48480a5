/*
 * Marker graphic for gamepad selection. Start polls once per frame until the input service exists,
 * then destroys the marker's game object unless the gamepad scheme is active. SetDisplay toggles
 * the visibility of its transform.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

public class AGESelectionMarker : MonoBehaviour
{
	public AgeTransform AgeTfm { get; private set; }

	private void Awake()
	{
		this.AgeTfm = base.GetComponent<AgeTransform>();
	}

	private IEnumerator Start()
	{
		IInputService inputManager = null;
		while (inputManager == null)
		{
			inputManager = Services.GetService<IInputService>();
			yield return null;
		}
		if (inputManager.CurrentControlScheme != ControlScheme.Gamepad)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public void SetDisplay(bool display)
	{
		this.AgeTfm.Visible = display;
	}
}
