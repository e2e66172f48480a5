public class PassiveSkill : Skill
{
	public PassiveSkill(Hero owner, SkillConfig config) : base(owner, config)
	{
	}
}
