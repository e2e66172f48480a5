/// <summary>
/// A named statistic holding a single float value.
/// </summary>
public struct LocalStatData
{
    public string Name;
    public float Value;
}
