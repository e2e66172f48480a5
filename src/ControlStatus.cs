public enum ControlStatus
{
	Pressed,
	Down,
	Up
}
