/*
 * Supplies a depth range's probability weight from the ProbabilityWeight element read from XML.
 */
using System;
using System.Xml.Serialization;

public class ProbabilityWeightDepthRangeConfig : DepthRangeConfig
  {
    [XmlElement(Type = typeof (EvolutiveValueConfig), ElementName = "ProbabilityWeight")]
    public EvolutiveValueConfig ProbabilityWeight { get; private set; }

    /// <summary>
    /// currentTotalValue is ignored. The weight depends only on the opening count and surface
    /// passed on to the evolutive value.
    /// </summary>
    public override float GetValue(int roomOpeningNumber = 0, float roomSurface = 0, float currentTotalValue = 0)
    {
      return this.ProbabilityWeight.GetValue(roomOpeningNumber, roomSurface);
    }
  }
