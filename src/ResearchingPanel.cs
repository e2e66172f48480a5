/*
 * Popup for an artifact that is already researching, holding one ResearchedBPItem bound to the
 * same artifact. While shown, the panel refreshes on each dungeon turn change so the turns-left
 * count stays current, and it hides itself when the artifact dies. Bind must come before showing
 * because OnShow subscribes to the artifact's death event.
 */
using System.Collections;


public class ResearchingPanel : PopupMenuPanel
{
	
	
	[UnityEngine.SerializeField]
	private ResearchedBPItem researchedBPItem;
	
	
	private Artifact artifact;
	
	
	public void Bind(Artifact artifact)
	{
		this.artifact = artifact;
		this.researchedBPItem.Bind(this.artifact);
	}
	
	
	public void Unbind()
	{
		this.researchedBPItem.Unbind();
		this.artifact = null;
	}
	
	
	public override void RefreshContent()
	{
		base.RefreshContent();
		this.researchedBPItem.RefreshContent();
	}
	
	
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Both handlers are removed in OnHide. The artifact must stay bound until then so the same
		// health component is unsubscribed.
		base.gameEventManager.OnDungeonTurnChanged += this.OnDungeonTurnChanged;
		this.artifact.HealthCpnt.OnDeath += this.OnArtifactDeath;
		yield break;
	}
	
	
	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		base.gameEventManager.OnDungeonTurnChanged -= this.OnDungeonTurnChanged;
		this.artifact.HealthCpnt.OnDeath -= this.OnArtifactDeath;
		yield break;
	}
	
	
	private void OnDungeonTurnChanged()
	{
		this.RefreshContent();
	}
	
	
	private void OnCloseButtonClick()
	{
		this.Hide(false);
	}
	
	
	private void OnArtifactDeath(ulong attackerOwnerPlayerID = 0UL)
	{
		this.Hide(false);
	}
}
