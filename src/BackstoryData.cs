/// <summary>
/// One step of a hero's backstory: hero name, story name, step index and text.
/// </summary>
public struct BackstoryData
{
	public string HeroName;

	public string StoryName;

	public int StepIndex;

	public string Text;
}
