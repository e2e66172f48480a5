/*
 * Save record pairing a story name with a step index within it.
 */
using Cyrotor;
using UnityEngine;

public struct StorySaveData
{
	public string StoryName;
	public int StepIndex;

}
