/*
 * Pooled visual. Init spawns a randomly chosen particle prefab as a child and starts moving toward
 * a target each frame; both objects return to the pool once the particles stop playing.
 */
using Cyrotor;
using UnityEngine;

public class RoomDustLootVFX : MonoBehaviour
{
	public void Init (int dustLootAmount, Vector3 targetPos)
	{
		this.targetPos = targetPos;
		this.isLaunched = true;
		GameObjectPoolManager safeSingletonManagerGet = SingletonManager.Get<GameObjectPoolManager> (true);
		GameObject vfxPfb = this.GetVFXPfb (dustLootAmount);
		// The effect is parented to this transform, so it travels with it.
		this.vfxGO = safeSingletonManagerGet.Instantiate (vfxPfb, base.transform.position, Quaternion.identity, base.transform);
		this.vfx = this.vfxGO.GetComponent<ParticleSystem> ();
		this.vfx.Play (true);
	}

	private GameObject GetVFXPfb (int dustLootAmount)
	{
		// The choice is random among vfxPfbs.
		return Extensions.GetRandom<GameObject> (this.vfxPfbs);
	}

	private void Update ()
	{
		if (this.isLaunched) {
			// Moves at moveSpeed units per second along the normalized direction to targetPos,
			// whatever the remaining distance.
			this.transform.position += (this.targetPos - this.transform.position).normalized * Time.deltaTime * this.moveSpeed;
			if (!this.vfx.isPlaying) {
				GameObjectPoolManager safeSingletonManagerGet = SingletonManager.Get<GameObjectPoolManager> (true);
				safeSingletonManagerGet.Recycle (this.vfxGO);
				safeSingletonManagerGet.Recycle (base.gameObject);
			}
		}
	}

	[SerializeField]
	private float moveSpeed;


	private ParticleSystem vfx;

	/// <summary>
	/// Keeps Update idle until Init has run.
	/// </summary>
	private bool isLaunched;

	private Vector3 targetPos;

	private GameObject vfxGO;


	[SerializeField]
	private GameObject[] vfxPfbs;
}
