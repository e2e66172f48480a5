/// <summary>
/// Enumerates six object categories that downloadable content can hold.
/// </summary>
public enum DLCObjectType
{
	Ship,
	Hero,
	Mob,
	BluePrint,
	Item,
	Event
}
