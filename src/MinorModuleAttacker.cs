/*
 * Runs a minor module's attacks through its MinorModule. Pooled effects are spawned under the
 * module's sprite holder, and the overheating effect is swapped by level. Each frame, rotating
 * modules are turned toward the target. Projectiles from fixed modules are raised according to
 * their health bar height.
 */
using UnityEngine;

/// <summary>
/// The attribute guarantees the MinorModule that Awake caches and every other member uses.
/// </summary>
[RequireComponent(typeof(MinorModule))]
public class MinorModuleAttacker : Attacker
{
	MinorModule minorModule;

	public void UpdateOverheatingVFX(int level)
	{
		if(level <= overheatingLevelVFXPfb.Length)
		{
			// The level is one-based, so level 1 uses the first prefab. The old effect goes back
			// to the pool, and its playing state carries over to the new one.
			var pfb = overheatingLevelVFXPfb[level - 1];
			bool playing = false;
			if(this.overheatingVFX != null)
			{
				playing = overheatingVFX.isPlaying;
				this.goPoolManager.Recycle(this.overheatingVFX.gameObject);
			}
			this.overheatingVFX = InstantiatePfb(pfb).GetComponent<ParticleSystem>();
			if(playing && this.overheatingVFX != null)
			{
				overheatingVFX.Play(true);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.minorModule = base.GetComponent<MinorModule>();
	}

	public override GameObject InstantiatePfb(GameObject pfb)
	{
		return this.minorModule.InstantiatePfb(pfb);
	}

	protected override void Update()
	{
		base.Update();
		if (this.minorModule.Config.Rotate && this.minorModule.IsPowered && this.Target != null && !this.IsOverheating)
		{
			// Points the sprite's up axis away from the target, then forces x to 270 and turns y
			// by 180 to match the tilt set at build time. Aiming pauses while overheating.
			this.minorModule.SpriteHolderTfm.transform.up = -this.Target.transform.position + this.minorModule.SpriteHolderTfm.transform.position;
			this.minorModule.SpriteHolderTfm.transform.localEulerAngles = new Vector3(270, this.minorModule.SpriteHolderTfm.transform.localEulerAngles.y + 180, this.minorModule.SpriteHolderTfm.transform.localEulerAngles.z);
		}
	}

	protected override Vector3 GetProjectileLaunchPosition()
	{
		var projecLaunchPos = base.GetProjectileLaunchPosition();
		if (this.minorModule != null && !this.minorModule.Config.Rotate)
		{
			float heightAdjustment = minorModule.GetSimPropertyValue(SimulationProperties.HealthBarHeight);
			if (heightAdjustment > 0)
			{
				// Fixed modules launch from half the health bar height above the base position.
				// For example, a height of 2 raises the launch point by 1.
				projecLaunchPos = new Vector3(projecLaunchPos.x, projecLaunchPos.y + heightAdjustment / 2, projecLaunchPos.z);
			}
		}
		return projecLaunchPos;
	}
}
