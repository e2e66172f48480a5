/*
 * Flies a pooled projectile in a straight line toward an aim point. When the projectile comes
 * within hitDistance, or its target is gone, it fires OnHit, spawns a pooled impact effect and
 * returns itself to the pool. Init must run before Update does anything, since isLaunched starts
 * false. Awake must run before Init, because both use the pool manager that Awake fetches.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class AttackProjectile : MonoBehaviour
{
	/// <summary>
	/// Receives the struck target and the aim point, which Init may have raised to mid health-bar
	/// height.
	/// </summary>
	public delegate void OnHitHandler(AITarget target, Vector3 targetPosition);

	/// <summary>
	/// Update nulls this after each impact, so a reused projectile needs its handlers subscribed
	/// again after every launch.
	/// </summary>
	public OnHitHandler OnHit;

	public float MoveSpeed { get; set; }

	/// <summary>
	/// Compared as a square against the dungeon's squared distance, so the check avoids a square
	/// root.
	/// </summary>
	[SerializeField]
	private float hitDistance;

	private bool isLaunched;
	private AITarget target;
	private Vector3 targetPosition;
	private Dungeon dungeon;
	private string attackType;
	private Transform tfm; 
	private AttackTypeConfig attackTypeConfig;
	private GameObjectPoolManager goPoolManager;
	private GameObject projectileVFXGO;

	private void Awake()
	{
		this.goPoolManager = SingletonManager.Get<GameObjectPoolManager>(true);
	}

	/// <summary>
	/// Reads speed from the attack type's config and fixes the aim point once, so the flight never
	/// tracks a moving target. The target must not be null, because GetComponent is called on it.
	/// If the health bar is 2 high, the aim point rises by 1 on y.
	/// </summary>
	public void Init(AITarget target, Vector3 targetPosition, string attackType)
	{
		this.tfm = this.transform;
		this.attackTypeConfig = Databases.GetDatabase<AttackTypeConfig>(false).GetValue(attackType);
		this.attackType = attackType;
		
		this.isLaunched = true;
		this.target = target;
		this.MoveSpeed = attackTypeConfig.ProjectileSpeed;
		this.dungeon = SingletonManager.Get<Dungeon>(true);
		this.targetPosition = targetPosition;
		SimMonoBehaviour simBehaviour = target.GetComponent<SimMonoBehaviour>();
		if (simBehaviour != null)
		{
			float halfHealthBarHeight = simBehaviour.GetSimPropertyValue(SimulationProperties.HealthBarHeight) / 2.0f;
			if (halfHealthBarHeight > 0)
				this.targetPosition = new Vector3(targetPosition.x, targetPosition.y + halfHealthBarHeight, targetPosition.z);
		}

		// A pooled projectile may still carry the trail effect from its previous launch, so that
		// effect is recycled before a new one is parented under this transform.
		if (this.projectileVFXGO != null)
		{
			goPoolManager.Recycle(this.projectileVFXGO);
			this.projectileVFXGO = null;
		}

		string projectilePrefabPath = "VFX/Projectile/" + attackType;
		GameObject projectilePrefab = (GameObject)Resources.Load(projectilePrefabPath, typeof(GameObject));
		if (projectilePrefab != null)
			this.projectileVFXGO = goPoolManager.Instantiate(projectilePrefab, tfm.position, tfm.rotation, tfm);
		
		RotateTowardTarget();
	}

	private void Update()
	{
		if (!this.isLaunched)
			return;

		// A missing target counts as arrival. OnHit and the impact effect are then skipped, and
		// only the recycling below runs.
		if (this.target == null || this.dungeon.GetSqrDistance(this.tfm.position, this.targetPosition) <= this.hitDistance * this.hitDistance)
		{
			if (this.OnHit != null && this.target != null)
				this.OnHit(this.target, this.targetPosition);

			if (this.target != null)
			{
				// Delete lvl title on impact (optional)
				string baseName = this.attackType;
				// The last "_LVL" suffix is cut, so "Fireball_LVL2" loads "VFX/Impact/Fireball",
				// and one impact effect serves every level.
				int index = baseName.LastIndexOf("_LVL");
				if (index != -1)
					baseName = baseName.Substring(0, index);
				
				string impactPrefabPath = "VFX/Impact/" + baseName;
				GameObject impactPrefab = (GameObject)Resources.Load(impactPrefabPath, typeof(GameObject));
				if (impactPrefab != null)
				{
					GameObject impactVFXGO = goPoolManager.Instantiate(impactPrefab, tfm.position, tfm.rotation, null);
					ParticleSystem impactVFX = impactVFXGO.GetComponent<ParticleSystem>();
					if (impactVFX != null)
					{
						if (this.target != null)
						{
							impactVFX.transform.position = this.targetPosition;
							if (this.attackTypeConfig != null && this.attackTypeConfig.ImpactFollowTarget)
							{
								// Attach VFX to parent. If parent dies then impact VFX should too. Anyway they're stuck to the mobs.
								impactVFX.transform.parent = this.target.Tfm;
							}
						}
						impactVFX.Play(true);
						// The effect goes back to the pool once its particle duration has elapsed.
						goPoolManager.DelayRecycle(impactVFX.gameObject, impactVFX.duration);
					}
				}
			}

			if (this.projectileVFXGO != null)
			{
				goPoolManager.Recycle(this.projectileVFXGO);
				this.projectileVFXGO = null;
			}

			if (this.OnHit != null)
				this.OnHit = null;
			goPoolManager.Recycle(this.gameObject);
		}
		else
		{
			// The step is capped at the remaining distance, so the projectile cannot overshoot.
			// With 0.5 left, speed 10 and a frame of 0.1 s, it moves 0.5 and not 1.
			Vector3 position = this.tfm.position;
			Vector3 direction = this.targetPosition - position;
			float magnitude = direction.magnitude;
			float vMagnitude = Time.deltaTime * this.MoveSpeed;
			float moveMagnitude = Mathf.Min(magnitude, vMagnitude);
			this.tfm.position += direction * (moveMagnitude / magnitude);
		}
	}

	/// <summary>
	/// Only Init calls this, so the projectile faces the aim point once and keeps that heading.
	/// </summary>
	private void RotateTowardTarget()
	{
		Vector3 direction = this.targetPosition - tfm.position;
		// Direction may be zero (or infinitely small). Do not rotate then
		if (direction.sqrMagnitude > Mathf.Epsilon)
			tfm.forward = direction;
	}
}
