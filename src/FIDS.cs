/// <summary>
/// Enumerates the four FIDS resources: Food, Industry, Dust and Science.
/// </summary>
public enum FIDS
{
	Food,
	Industry,
	Dust,
	Science
}
