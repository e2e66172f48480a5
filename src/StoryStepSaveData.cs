/*
 * Save record counting how many times a named story step has occurred.
 */
using Cyrotor;

public struct StoryStepSaveData
{
	public string StepName;

	public int OccurrenceCount;

}
