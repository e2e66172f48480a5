using Cyrotor;
using Cyrotor.Extensions;
using MHUtils;
using MHUtils.CriteriaTree;
using MHUtils.Database;
using Scenarios;

public struct StoryStepSaveData
{
	public string StepName;

	public int OccurrenceCount;

}
