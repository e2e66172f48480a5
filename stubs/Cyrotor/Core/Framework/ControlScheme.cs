// Replacement for the framework's control schemes: the two real schemes, every other spelling the code uses as an alias.
namespace Cyrotor.Unity.Framework
{
	public enum ControlScheme
	{
		MouseKeyboard,
		XBoxController,
		BackToBasics = MouseKeyboard,
		Console = XBoxController,
		Controller = XBoxController,
		Core1 = XBoxController,
		ControlScheme_Player = XBoxController,
		Default = MouseKeyboard,
		Gamepad = XBoxController,
		GamePad = XBoxController,
		GamepadAnyPlatform = XBoxController,
		GamepadWin = XBoxController,
		Joystick = XBoxController,
		Keyboard = MouseKeyboard,
		KeyboardAndMouse = MouseKeyboard,
		KeyboardMouse = MouseKeyboard,
		Minimalist = XBoxController,
		Mouse = MouseKeyboard,
		MouseAndKeyboard = MouseKeyboard,
		Pad = XBoxController,
		PadScheme = XBoxController,
		Pc = MouseKeyboard,
		Tactile = XBoxController,
		Touch = XBoxController,
		XBox = XBoxController,
		Xbox360 = XBoxController,
		XBox360 = XBoxController,
		XboxOne = XBoxController,
		Xbox360Pad = XBoxController,
	}
}
