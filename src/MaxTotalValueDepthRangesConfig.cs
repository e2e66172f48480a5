/*
 * Caps the value computed by the base depth ranges so the running total never goes past
 * MaxTotalValue.
 */
using System.Xml.Serialization;

public class MaxTotalValueDepthRangesConfig<T> : DepthRangesConfig<T> where T : DepthRangeConfig
{
    [XmlAttribute("MaxTotalValue")]
    public float MaxTotalValue { get; private set; }

    public override float GetValue(int roomOpeningNumber = 0, float roomSurface = 0f, float currentTotalValue = 0f, int dungeonLevelFrom = 0, int dungeonLevelTo = 0)
    {
        float value = base.GetValue(roomOpeningNumber, roomSurface, currentTotalValue, dungeonLevelFrom, dungeonLevelTo);

        // A cap of zero or less turns the limit off. For example, with cap 10 and base value 5, a
        // current total of 7 gives 3 and a current total of 12 gives 0.
        if (this.MaxTotalValue > 0f)
        {
            float remainingTotal = this.MaxTotalValue - currentTotalValue;
            if (value > remainingTotal)
                value = remainingTotal > 0f ? remainingTotal : 0f;
        }

        return value;
    }
}
