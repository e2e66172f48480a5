/*
 * Health bar whose width follows current over max health each frame. It is shown only while the
 * holder is alive, visible or overridden, and damaged unless full bars are allowed.
 */
using UnityEngine;

public class HealthBarDisplayer : BarDisplayer
{
	[SerializeField]
	protected bool debug;

	public bool ShowEvenWhenHolderIsHidden;

	public bool ShowEvenWhenFullLife;

	protected Health healthCpt;

	public override void ShowBar()
	{
		if (barContainer != null)
		{
			barContainer.gameObject.SetActive(value: true);
		}
	}

	public override void UpdateBarDisplay()
	{
		if ((!IsHolderHidden || ShowEvenWhenHolderIsHidden) && healthCpt.IsAlive() && (ShowEvenWhenFullLife || !healthCpt.IsFullLive()))
		{
			ShowBar();
		}
		else
		{
			HideBar();
		}
	}

	public virtual void UpdateHealthBarHeight()
	{
		if (barContainer != null && healthCpt.SimMB != null)
		{
			float simPropertyValue = healthCpt.SimMB.GetSimPropertyValue(SimulationProperties.HealthBarHeight);
			// Non-positive heights leave the container where it was placed.
			if (simPropertyValue > 0f)
			{
				barContainer.localPosition = new Vector3(barContainer.localPosition.x, simPropertyValue, barContainer.localPosition.z);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		healthCpt = GetComponent<Health>();
		HideBar();
	}

	private void Update()
	{
		float maxHealth = healthCpt.GetMaxHealth();
		// Skipping a zero max avoids dividing by zero. For example, 30 of 120 health scales the
		// bar to 0.25 wide.
		if (maxHealth != 0f && barScaler != null)
		{
			barScaler.localScale = new Vector3(healthCpt.GetHealth() / maxHealth, 1f, 1f);
		}
	}
}
