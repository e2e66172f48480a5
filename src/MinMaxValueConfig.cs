/*
 * A float range read from XML. A missing MaxValue defaults to -1, and a missing MinValue to 0.
 */
using System.Xml.Serialization;

public class MinMaxValueConfig
{
    [XmlAttribute("MinValue")]
    public float MinValue { get; private set; }

    [XmlAttribute("MaxValue")]
    public float MaxValue { get; private set; }

    public MinMaxValueConfig()
    {
        this.MaxValue = -1f;
    }

    public float GetRandomValueInRange()
    {
        // Passes the bounds to RandomGenerator unchanged.
        return RandomGenerator.RangeFloat(this.MinValue, this.MaxValue);
    }

    public override string ToString()
    {
        return string.Format("({0},{1})", MinValue, MaxValue);
    }
}
