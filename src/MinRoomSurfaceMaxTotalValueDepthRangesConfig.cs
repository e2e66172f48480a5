/*
 * Adds a room-size gate in front of the total-capped value.
 */
using System.Xml.Serialization;

public class MinRoomSurfaceMaxTotalValueDepthRangesConfig<T> : MaxTotalValueDepthRangesConfig<T> where T : DepthRangeConfig
{
    [XmlAttribute("MinRoomSurface")]
    public int MinRoomSurface { get; private set; }

    public override float GetValue(int roomOpeningNumber = 0, float roomSurface = 0f, float currentTotalValue = 0f, int dungeonLevelFrom = 0, int dungeonLevelTo = 0)
    {
        // A negative MinRoomSurface turns the gate off. For example, MinRoomSurface 4 and surface
        // 3 return 0 without evaluating the base.
        if (this.MinRoomSurface >= 0 && roomSurface < this.MinRoomSurface)
            return 0f;

        return base.GetValue(roomOpeningNumber, roomSurface, currentTotalValue, dungeonLevelFrom, dungeonLevelTo);
    }
}
