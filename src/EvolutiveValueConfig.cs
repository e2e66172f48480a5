/*
 * Computes a value from a start value plus linear depth and room surface bonuses, with optional
 * clamping to a minimum and a maximum.
 */
using System.Xml.Serialization;

public class EvolutiveValueConfig {
  public EvolutiveValueConfig() {
    DepthBonus = 0f;
    RoomSurfaceBonus = 0f;
    // A negative bound disables that clamp, so both default to unbounded.
    MinValue = -1f;
    MaxValue = -1f;
  }

  [XmlAttribute("StartValue")] public float StartValue { get; private set; }
  [XmlAttribute("DepthBonus")] public float DepthBonus { get; private set; }
  [XmlAttribute("RoomSurfaceBonus")] public float RoomSurfaceBonus { get; private set; }
  [XmlAttribute("MaxValue")] public float MaxValue { get; private set; }
  [XmlAttribute("MinValue")] public float MinValue { get; private set; }

  public float GetValue(int depth, float roomSurface) {
    float value = StartValue;
    value += depth * DepthBonus;
    value += roomSurface * RoomSurfaceBonus;
    // Example: start 2, depth 3 at bonus 1, surface 10 at bonus 0.5 gives 10, and a MaxValue of 8
    // clamps it to 8.
    if (MinValue >= 0 && value < MinValue) {
      value = MinValue;
    }
    if (MaxValue >= 0 && value > MaxValue) {
      value = MaxValue;
    }
    return value;
  }
}
