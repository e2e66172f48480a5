/*
 * Describes one mob type that may spawn, with door, per-wave and per-room limits and a spawn
 * weight, read from XML attributes.
 */
using System.Xml.Serialization;

public class EligibleMobConfig {
  public EligibleMobConfig() {
    // With no MaxPerRoom attribute there is no per-room limit.
    MaxPerRoom = int.MaxValue;
  }

  [XmlAttribute("MobClassName")] public string MobClassName { get; private set; }
  [XmlAttribute("MinOpenDoor")] public int MinOpenDoor { get; private set; }
  [XmlAttribute("MaxPerWave")] public int MaxPerWave { get; private set; }
  [XmlAttribute("MaxPerRoom")] public int MaxPerRoom { get; private set; }
  [XmlAttribute("SpawnProbWeight")] public float SpawnProbWeight { get; private set; }
}
