/// <summary>
/// Chooses whether curve values are combined by addition or by multiplication.
/// </summary>
public enum CurveOperationType
{
	Addition,
	Multiplication
}
