/*
 * Gives a dynamic event its probability weight for a room. The curve is evaluated for that room,
 * then raised by the dungeon's EventProbBonus when the event's difficulty impact points the same
 * way as the dungeon's difficulty trend.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DynamicEventConfig {
  public DynamicEventConfig() {
  }

  [XmlIgnore] public StaticString Name { get; private set; }
  [XmlAttribute("Name")] public string XmlSerializableName { get { return (string)Name; } set { Name = value; } }
  [XmlElement(typeof(CurveDefinedValue), ElementName = "ProbWeight")]
	public CurveDefinedValue _ProbWeight { get; private set; }
	[XmlAttribute("LevelDifficultyImpact")] public int LevelDifficultyImpact { get; private set; }

	public virtual float GetProbWeightValue(Room room) {
		float probWeight = _ProbWeight.GetValue(room);
		Dungeon dungeon = SingletonManager.Get<Dungeon>(true);
		// Example: difficulty increasing, impact 2, bonus 0.5 turns weight 4 into 6. An impact of
		// 0 never gets the bonus.
		if (dungeon.ShouldDifficultyIncrease && LevelDifficultyImpact > 0 || !dungeon.ShouldDifficultyIncrease && LevelDifficultyImpact < 0) {
			probWeight *= 1 + dungeon.EventProbBonus;
		}
		return probWeight;
	}
}
