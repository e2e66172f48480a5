/*
 * Health bar that reads an Energy component and keeps its authored height.
 */
using UnityEngine;

public class EnergyBarDisplayer : HealthBarDisplayer
{
	public override void UpdateHealthBarHeight()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		healthCpt = GetComponent<Energy>();
	}
}
