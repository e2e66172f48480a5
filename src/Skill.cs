using Cyrotor.Unity.Simulation;

public class Skill
{
	protected Hero owner;

	public Skill(Hero owner, SkillConfig config)
	{
		this.owner = owner;
		this.Config = config;
		this.OwnerSimDesc = SimMonoBehaviour.GetDBDescriptorByName(config.Name);
		this.TargetSimDesc = SimMonoBehaviour.GetDBDescriptorByName(config.Name + "_Target");
	}

	public SkillConfig Config { get; private set; }

	public SimulationDescriptor OwnerSimDesc { get; private set; }

	public SimulationDescriptor TargetSimDesc { get; private set; }

	public int PreviewLevel { get; set; }

	public SimulationObject GetSimObj()
	{
		return this.owner.GetSimObj();
	}
}
