/*
 * Saved artifact state: its room, health, researched blueprint name and research start turn.
 */
using Cyrotor;

public struct ArtifactSaveData
{
	public int RoomID;

	public float Health;

	public StaticString ResearchedBPName;

	public int ResearchStartTurn;
}
