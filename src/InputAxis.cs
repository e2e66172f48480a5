public enum InputAxis
{
	LeftStickHorizontal,
	LeftStickVertical,
	RightStickHorizontal,
	RightStickVertical,
	DPadHorizontal,
	DPadVertical,
	DPadVerticalWindows10,
	LeftTrigger,
	RightTrigger,
	RAxisX,
	RAxisY
}
