/*
 * Heat bar with two scalers inside a shared container: the normal one tracks heat and the overheat
 * one tracks overheat. Only one is shown at a time.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class HeatBarDisplayer : BarDisplayer
{
	[SerializeField]
	private Transform overheatBarScaler;

	private Attacker attackerCpt;

	protected override void Awake()
	{
		base.Awake();
		attackerCpt = GetComponent<Attacker>();
	}

	public override void ShowBar()
	{
		// Only acts while the container is inactive, so a call made while the overheat scaler is
		// showing leaves it showing.
		if (barContainer != null && !barContainer.gameObject.activeSelf)
		{
			barContainer.gameObject.SetActive(value: true);
			barScaler.gameObject.SetActive(value: true);
			if (overheatBarScaler != null)
			{
				overheatBarScaler.gameObject.SetActive(value: false);
			}
		}
	}

	public void ShowOverheatBar()
	{
		if (overheatBarScaler != null)
		{
			barContainer.gameObject.SetActive(value: true);
			overheatBarScaler.gameObject.SetActive(value: true);
			if (barScaler != null)
			{
				barScaler.gameObject.SetActive(value: false);
			}
		}
	}

	public override void UpdateBarDisplay()
	{
		// Holders that cannot overheat return early, leaving the bar as it was. Overheating takes
		// priority over plain heat.
		if (!attackerCpt.CanOverheat)
		{
			return;
		}
		if (attackerCpt.IsOverheating && !IsHolderHidden)
		{
			if (overheatBarScaler != null)
			{
				overheatBarScaler.localScale = new Vector3(attackerCpt.OverheatPCt, 1f, 1f);
			}
			ShowOverheatBar();
		}
		else if (attackerCpt.Heat > 0f && !IsHolderHidden)
		{
			if (barScaler != null)
			{
				barScaler.localScale = new Vector3(attackerCpt.HeatPCt, 1f, 1f);
			}
			ShowBar();
		}
		else
		{
			HideBar();
		}
	}
}
