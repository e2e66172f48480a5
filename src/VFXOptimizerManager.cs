/*
 * Keeps the list of registered VFXOptimizer instances and the shared count of visible, shown
 * effects. It calls CheckVisibility on every registered effect each visibilityCheckPeriod seconds,
 * starting one period after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFXOptimizerManager : MonoBehaviour
{
	[SerializeField]
	private int maxVisibleVFXCount;

	[SerializeField]
	private float visibilityCheckPeriod;

	private List<VFXOptimizer> vfxs = new List<VFXOptimizer>();

	public int MaxVisibleVFXCount
	{
		get
		{
			return this.maxVisibleVFXCount;
		}
	}

	/// <summary>
	/// In the code here, only the VFXOptimizer instances change this count, each adjusting it when
	/// its own visible-and-shown state changes.
	/// </summary>
	public int VisibleShownVFXCount { get; set; }

	private void Start()
	{
		base.InvokeRepeating("CheckVFXsVisibility", this.visibilityCheckPeriod, this.visibilityCheckPeriod);
	}

	public void RegisterVFX(VFXOptimizer vfx)
	{
		this.vfxs.Add(vfx);
	}

	public void UnregisterVFX(VFXOptimizer vfx)
	{
		this.vfxs.Remove(vfx);
	}

	private void CheckVFXsVisibility()
	{
		for (int i = 0; i < this.vfxs.Count; i++)
		{
			VFXOptimizer vfx = this.vfxs[i];
			vfx.CheckVisibility();
		}
	}
}
