public enum InputMode
{
	Game
}
