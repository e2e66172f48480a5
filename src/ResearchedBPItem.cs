/*
 * Shows the blueprint an artifact is researching and how many turns remain, derived from the
 * artifact's start turn and the configured research length.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;


public class ResearchedBPItem : BPItem
{
	
	
	[UnityEngine.SerializeField]
	private AgePrimitiveLabel turnsLeftLabel;
	
	
	private Artifact artifact;
	
	
	public void Bind(Artifact artifact)
	{
		this.Bind(artifact.ResearchedBP);
		this.artifact = artifact;
	}
	
	
	public override void Unbind()
	{
		this.artifact = null;
		base.Unbind();
	}
	
	
	public override void RefreshContent()
	{
		base.RefreshContent();
		// Turns left equal start turn plus research turn count minus current turn. For example,
		// research started on turn 10 with a 5-turn count shows 3 on turn 12.
		this.turnsLeftLabel.Text = AgeLocalizer.Instance.LocalizeString("%ResearchTurnLeftValueFormat").Replace("$Value", (this.artifact.ResearchStartTurn + GameConfig.GetGameConfig().BluePrintResearchTurnCount - SingletonManager.Get<Dungeon>(true).Turn).ToString());
	}
}
