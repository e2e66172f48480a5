public enum CrystalState
{
	Plugged,
	Unplugged,
	PluggedOnExitSlot
}
