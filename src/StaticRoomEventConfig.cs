/*
 * Configures a static room event: a probability weight curve, min and max count curves, and flags
 * for forbidding dungeon events and for needing a major module slot. Unlike
 * DynamicRoomEventConfig, it holds no evaluation logic.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class StaticRoomEventConfig {

  [XmlIgnore] public StaticString Name { get; private set; }
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
  [XmlAttribute("ForbidDungeonEvent")] public bool ForbidDungeonEvent { get; private set; }
  [XmlAttribute("NeedMajorModuleSlot")] public bool NeedMajorModuleSlot { get; private set; }

  [XmlElement(typeof(CurveDefinedValue), ElementName = "ProbWeight")]
  public CurveDefinedValue ProbWeight { get; private set; }
  /// <summary>
  /// CountMin and CountMax are curves, so the allowed count range can differ from room to room.
  /// </summary>
  [XmlElement(typeof(CurveDefinedValue), ElementName = "CountMin")]
  public CurveDefinedValue CountMin { get; private set; }
  [XmlElement(typeof(CurveDefinedValue), ElementName = "CountMax")]
  public CurveDefinedValue CountMax { get; private set; }
}
