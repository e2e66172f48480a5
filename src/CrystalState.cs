/// <summary>
/// Crystal placement states; OnTrolley shares value 0 with Plugged, so the two compare equal.
/// </summary>
public enum CrystalState
{
	Plugged,
	Unplugged,
	PluggedOnExitSlot,
	OnTrolley = Plugged
}
