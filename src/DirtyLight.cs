/*
 * Switches a light between on and off presets of intensity and range. Its renderers, smoke
 * particles and flare object are turned on or off along with it.
 */
using Cyrotor;
using UnityEngine;

public class DirtyLight : RoomLight
{
	[SerializeField]
	private Light lightCpnt;

	[SerializeField]
	private Renderer[] renderers;

	[SerializeField]
	private float lightOnIntensity;

	[SerializeField]
	private float lightOnRange;

	[SerializeField]
	private float lightOffIntensity;

	[SerializeField]
	private float lightOffRange;

	[SerializeField]
	private ParticleSystem smokeParticles;

	[SerializeField]
	private GameObject flareGO;

	private void Awake()
	{
		// Replaces any serialized light with the first Light found on this object or its children.
		lightCpnt = GetComponentInChildren<Light>();
		if (lightCpnt == null)
		{
			Diagnostics.LogError("{0} > DirtyLight.Awake: no light component found!", Extensions.GetScenePath(this));
		}
	}

	public void ToggleLightIntensity(bool on)
	{
		// With no light found, the whole toggle is skipped, including renderers, smoke and flare.
		if (!(lightCpnt == null))
		{
			lightCpnt.intensity = (on ? lightOnIntensity : lightOffIntensity);
			lightCpnt.range = (on ? lightOnRange : lightOffRange);
			Renderer[] lightRenderers = renderers;
			foreach (Renderer renderer in lightRenderers)
			{
				if (renderer != null)
				{
					renderer.enabled = on;
				}
			}
			if (smokeParticles != null)
			{
				if (on)
				{
					smokeParticles.Play(withChildren: true);
				}
				else
				{
					smokeParticles.Stop(withChildren: true);
				}
			}
			if (flareGO != null)
			{
				flareGO.SetActive(on);
			}
		}
	}
}
