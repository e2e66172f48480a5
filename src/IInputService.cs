using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IInputService : IService
{
	event InputModeSelectedEventHandler OnInputModeSelected;

	ControlScheme CurrentControlScheme { get; set; }

	bool KeyboardShortcutEnabled { get; }

	bool EdgeScrollingEnabled { get; }

	float EdgeScrollingBordersWidth { get; }

	bool BlockControls { get; set; }

	List<ClickDownInfo> RightClickInfos { get; }

	void EnableKeyboardShortcuts();

	void DisableKeyboardShortcuts();

	void StopClickEventPropagation();

	void StopMouseWheelEventPropagation();

	void SetInputMode(InputMode mode);

	InputMode GetInputMode();

	bool GetControl(Control control);

	bool GetControlDown(Control control);

	bool GetControlUp(Control control);

	float GetAxisValue(InputAxis axis);

	void ClearCachedInputs();

	void LockInteractivity(InteractivityLockReason lockReason);

	void UnlockInteractivity(InteractivityLockReason lockReason);

	void SetPadMode(bool enable);
}
