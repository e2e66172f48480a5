/// <summary>
/// Selection navigation modes: StepByStep, Radial and Scroll, numbered 0 to 2.
/// </summary>
public enum SelectionMode {
	StepByStep,
	Radial,
	Scroll
}
