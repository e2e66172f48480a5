/*
 * Text field that records up to two held keys for a key binding and reports each key event to a
 * callback object via SendMessage. On focus gain the callback is detached, and it is restored on
 * the first KeyDown seen while the left mouse button is held; until then no keys are recorded.
 * Init caches every KeyCode value and the configured callback object.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyBindingTextField : AgeControlTextField
{
	private KeyCode[] allKeyCodes = null;
	private GameObject savedOnKeyDownObject = null;
	private bool waitingForMouseUp = false;

	public List<KeyCode> KeysCurrentlyPressed = new List<KeyCode>();

	public override void KeyDown()
	{
		if (this.waitingForMouseUp)
		{
			if (Input.GetKey(KeyCode.Mouse0))
			{
				this.waitingForMouseUp = false;
				this.OnKeyDownObject = this.savedOnKeyDownObject;
			}
		}
		else
		{
			// Each KeyCode currently held is appended while the list holds fewer than two entries.
			for (int i = 0; i < this.allKeyCodes.Length; i++)
			{	
				if (Input.GetKey(this.allKeyCodes[i]) && this.KeysCurrentlyPressed.Count < 2)
				{
					this.KeysCurrentlyPressed.Add(this.allKeyCodes[i]);
				}
			}

			if (this.OnKeyDownObject != null && !string.IsNullOrEmpty(this.OnKeyDownMethod))
			{
				// RequireReceiver makes Unity log an error if the target has no such method.
				this.OnKeyDownObject.SendMessage(this.OnKeyDownMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}
	}

	public override void FocusGain()
	{
		base.FocusGain();

		this.waitingForMouseUp = true;
		this.OnKeyDownObject = null;
	}

	public override void FocusLoss()
	{
		waitingForMouseUp = false;
		base.FocusLoss();
		// The recorded keys are cleared whenever focus is lost.
		KeysCurrentlyPressed.Clear();
	}

	public override void Init()
	{
		base.Init();

		List<KeyCode> keyCodeList = new List<KeyCode>();
		foreach (KeyCode value in System.Enum.GetValues(typeof(KeyCode)))
		{
			keyCodeList.Add(value);
		}
		
		this.allKeyCodes = keyCodeList.ToArray();
		// Kept so FocusGain can null the callback and KeyDown can put it back.
		this.savedOnKeyDownObject = this.OnKeyDownObject;
	}
}
