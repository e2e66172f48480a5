// Replacement for the framework's Age GUI library: controls keep their state and send their handler message (the control's GameObject as argument) to their target.
using System;
using UnityEngine;

public struct AgeMouseEventData
{
	public Vector2 Cursor;
}

public class AgeAudio : MonoBehaviour
{
	public void MouseUp(AgeMouseEventData mouseEventData)
	{
	}
}

public class AgeControl : MonoBehaviour
{
	public AgeTransform AgeTransform
	{
		get
		{
			return AgeUtils.Require<AgeTransform>(this);
		}
	}

	public virtual void MouseEnter(Vector2 cursor)
	{
	}

	public virtual void MouseDown(AgeMouseEventData mouseEventData)
	{
	}

	public virtual void MouseUp(AgeMouseEventData mouseEventData)
	{
	}

	protected virtual void Awake()
	{
	}

	private protected void SendHandlerMessage(GameObject target, string methodName)
	{
		if (target != null && !string.IsNullOrEmpty(methodName))
		{
			target.SendMessage(methodName, this.gameObject, SendMessageOptions.RequireReceiver);
		}
	}
}

public class AgeControlHoverArea : AgeControl
{
}

public class AgeControlButton : AgeControl
{
	public string OnActivateMethod;

	public GameObject OnActivateObject;

	public string OnActivateData;

	public object OnActivateDataObject;

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (this.AgeTransform.Enable)
		{
			this.SendHandlerMessage(this.OnActivateObject, this.OnActivateMethod);
		}
	}
}

public class AgeControlButtonRadial : AgeControlButton
{
}

public class AgeControlToggle : AgeControl
{
	public bool State;

	public string OnSwitchMethod;

	public GameObject OnSwitchObject;

	public string OnSwitchData;

	public virtual bool Hovered { get; protected set; }

	public override void MouseEnter(Vector2 cursor)
	{
		this.Hovered = true;
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (this.AgeTransform.Enable)
		{
			this.State = !this.State;
			this.SendHandlerMessage(this.OnSwitchObject, this.OnSwitchMethod);
		}
	}
}

public class AgeControlToggleRadial : AgeControlToggle
{
}

public class AgeControlDropList : AgeControl
{
	public string[] ItemTable = new string[0];

	public string[] TooltipTable = new string[0];

	public int SelectedItem;

	public string OnSelectionMethod;

	public GameObject OnSelectionObject;

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (this.AgeTransform.Enable && this.ItemTable.Length > 0)
		{
			this.SelectedItem = (this.SelectedItem + 1) % this.ItemTable.Length;
			this.SendHandlerMessage(this.OnSelectionObject, this.OnSelectionMethod);
		}
	}
}

public class AgeControlSlider : AgeControl
{
	public float CurrentValue;

	public float MinValue;

	public float MaxValue = 100f;

	public string OnDragMethod;

	public GameObject OnDragObject;

	public void MouseDrag(Vector2 delta)
	{
		float range = this.MaxValue - this.MinValue;
		this.CurrentValue = Mathf.Clamp(this.CurrentValue + delta.x * range / Mathf.Max(this.AgeTransform.Width, 1f), this.MinValue, this.MaxValue);
		this.SendHandlerMessage(this.OnDragObject, this.OnDragMethod);
	}

	public void MouseLeave(Vector2 cursor)
	{
	}
}

public class AgeControlTextField : AgeControl
{
	public string ValidChars;

	public string OnKeyDownMethod;

	public GameObject OnKeyDownObject;

	public string OnValidateMethod;

	public GameObject OnValidateObject;

	public string OnFocusGainMethod;

	public GameObject OnFocusGainObject;

	public string OnFocusLossMethod;

	public GameObject OnFocusLossObject;

	private const KeyCode Return = (KeyCode)13;

	public AgePrimitiveLabel AgePrimitiveLabel
	{
		get
		{
			return AgeUtils.Require<AgePrimitiveLabel>(this);
		}
	}

	public virtual void Init()
	{
		this.AgePrimitiveLabel.ComputeText();
	}

	public virtual void FocusGain()
	{
		this.SendHandlerMessage(this.OnFocusGainObject, this.OnFocusGainMethod);
	}

	public virtual void FocusLoss()
	{
		this.SendHandlerMessage(this.OnFocusLossObject, this.OnFocusLossMethod);
	}

	public virtual void KeyDown()
	{
		if (Input.GetKeyDown(AgeControlTextField.Return))
		{
			this.SendHandlerMessage(this.OnValidateObject, this.OnValidateMethod);
		}
		else
		{
			this.Type();
			this.SendHandlerMessage(this.OnKeyDownObject, this.OnKeyDownMethod);
		}
	}

	private void Type()
	{
		string text = this.AgePrimitiveLabel.Text;
		foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
		{
			char typed = (char)key;
			if (!Input.GetKeyDown(key))
			{
				continue;
			}
			if (key == KeyCode.Backspace)
			{
				text = text.Substring(0, Math.Max(text.Length - 1, 0));
			}
			else if (key < KeyCode.Delete && (char.IsLetterOrDigit(typed) || typed == ' ') && (string.IsNullOrEmpty(this.ValidChars) || this.ValidChars.IndexOf(typed) >= 0))
			{
				text += typed;
			}
		}
		this.AgePrimitiveLabel.ForceText(text);
	}

	public void ReplaceInputText(string text)
	{
		this.AgePrimitiveLabel.ForceText(text);
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (this.AgeTransform.Enable && AgeManager.Instance != null)
		{
			AgeManager.Instance.FocusedControl = this;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.Init();
	}
}

public class AgeControlScrollView : AgeControl
{
	[SerializeField]
	public AgeTransform Viewport;

	[SerializeField]
	public AgeTransform VirtualArea;

	public void MouseWheel(float delta)
	{
		this.VirtualArea.Y += delta * Mathf.Max(this.VirtualArea.Height - this.Viewport.Height, 0f);
		this.OnPositionRecomputed();
	}

	public void OnPositionRecomputed()
	{
		this.VirtualArea.Y = Mathf.Clamp(this.VirtualArea.Y, Mathf.Min(this.Viewport.Height - this.VirtualArea.Height, 0f), 0f);
	}

	public void ResetUp()
	{
		this.VirtualArea.Y = 0f;
	}

	public void ResetDown()
	{
		this.VirtualArea.Y = Mathf.Min(this.Viewport.Height - this.VirtualArea.Height, 0f);
	}
}
