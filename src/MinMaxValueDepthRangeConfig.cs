/*
 * Depth range that returns a random value between two evolutive bounds.
 */
using System.Xml.Serialization;

public class MinMaxValueDepthRangeConfig : DepthRangeConfig
{
    [XmlElement(Type = typeof(EvolutiveValueConfig), ElementName = "MinValue")]
    public EvolutiveValueConfig MinValue { get; private set; }

    [XmlElement(Type = typeof(EvolutiveValueConfig), ElementName = "MaxValue")]
    public EvolutiveValueConfig MaxValue { get; private set; }

    public override float GetValue(int roomOpeningNumber = 0, float roomSurface = 0f, float currentTotalValue = 0f)
    {
        // Makes the opening number relative to this range's Start. For example, Start 3 and
        // opening 5 evaluate both bounds at 2.
        roomOpeningNumber -= this.Start;

        return RandomGenerator.RangeFloat(this.MinValue.GetValue(roomOpeningNumber, roomSurface), this.MaxValue.GetValue(roomOpeningNumber, roomSurface));
    }
}
