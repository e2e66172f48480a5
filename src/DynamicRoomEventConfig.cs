/*
 * Room events add a cap to the base weighting: the weight drops to zero once the dungeon's
 * recorded count for this event reaches the room's CountMax.
 */
using System.Xml.Serialization;

public class DynamicRoomEventConfig : DynamicEventConfig {
	public DynamicRoomEventConfig() {
	}

  [XmlAttribute("ForbidDungeonEvent")] public bool ForbidDungeonEvent { get; private set; }
  [XmlElement(typeof(CurveDefinedValue), ElementName = "CountMax")]
  public CurveDefinedValue CountMax { get; private set; }

  public override float GetProbWeightValue(Room room) {
    // Without a CountMax element there is no cap and only the base weighting applies.
    if (CountMax != null) {
      float countMax = CountMax.GetValue(room);
      if (countMax <= 0) {
        return 0;
      }
      // Name must match a RoomEvent member for this conversion to succeed.
      RoomEvent eventType = Name.ToEnum<RoomEvent>();
      Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
      if (dungeon.DynamicRoomEventCounts.ContainsKey(eventType) && dungeon.DynamicRoomEventCounts[eventType] >= countMax) {
        return 0;
      }
    }
    return base.GetProbWeightValue(room);
  }
}
