/*
 * One row of the research panel. It shows a blueprint's science cost in a format chosen by
 * affordability, and on click it starts research of that blueprint for the bound artifact. The
 * panel binds the row with the artifact, the blueprint and the panel itself, and uses that panel
 * reference to close after a successful research.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;


public class ResearchableBPItem : BPItem
{
	
	
	[UnityEngine.SerializeField]
	private AgePrimitiveLabel researchScienceCostLabel;
	
	
	[UnityEngine.SerializeField]
	private AgeTransform activateButton;
	
	
	private Artifact artifact;
	
	
	private ResearchPanel researchPanel;
	
	
	public void Bind(Artifact artifact, BluePrintConfig bpConfig, ResearchPanel researchPanel, AgeTransform tooltipDock)
	{
		// The base Bind stores the blueprint config that RefreshContent reads. The tooltip anchor
		// is moved only when both the button and its tooltip exist.
		this.Bind(bpConfig);
		this.artifact = artifact;
		this.researchPanel = researchPanel;
		if (this.activateButton != null)
		{
			AgeTooltip ageTooltip = this.activateButton.AgeTooltip;
			if (ageTooltip != null)
			{
				ageTooltip.Anchor = tooltipDock;
			}
		}
	}
	
	
	public override void Unbind()
	{
		this.artifact = null;
		this.researchPanel = null;
		base.Unbind();
	}
	
	
	public override void RefreshContent()
	{
		base.RefreshContent();
		// A stock equal to the cost counts as affordable and picks the OK format.
		if (Player.LocalPlayer.ScienceStock >= this.bpConfig.ResearchScienceCost)
		{
			this.researchScienceCostLabel.Text = AgeLocalizer.Instance.LocalizeString("%ResearchCostOKFormat").Replace("$Value", this.bpConfig.ResearchScienceCost.ToString());
			return;
		}
		this.researchScienceCostLabel.Text = AgeLocalizer.Instance.LocalizeString("%ResearchCostKOFormat").Replace("$Value", this.bpConfig.ResearchScienceCost.ToString());
	}
	
	
	private void OnResearchButtonClick()
	{
		IAudioEventService service = Services.GetService<IAudioEventService>();
		// The artifact decides whether research starts. On success a sound plays, the panel hides
		// and, when an analytics manager exists, the researched blueprint is reported. A refusal
		// only plays the error sound.
		if (this.artifact.ResearchBluePrintByPlayer(this.bpConfig))
		{
			service.Play2DEvent("Master/GUI/ResearchButton");
			this.researchPanel.Hide(false);
			GoogleAnalyticsManager analyticsManager = SingletonManager.Get<GoogleAnalyticsManager>(true);
			if (analyticsManager != null)
			{
				analyticsManager.SendResearchedBPAnalytics(this.bpConfig);
				return;
			}
		}
		else
		{
			service.Play2DEvent("Master/GUI/ErrorActionMenu");
		}
	}
}
