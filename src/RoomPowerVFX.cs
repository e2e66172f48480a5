/*
 * Pooled effect that travels to a destination with a Mover. On arrival it plays a power effect on
 * a target ModuleSlot, if one was given, stops its particles, and recycles itself after
 * destroyDelay seconds. The static VFXCount is incremented in Awake and decremented each time the
 * object is recycled.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Mover))]
public class RoomPowerVFX : MonoBehaviour
{
	private void Awake ()
	{
		this.mover = base.GetComponent<Mover> ();
		// The speed is picked once, in the range [minMoveSpeed, maxMoveSpeed].
		this.mover.MoveSpeed = RandomGenerator.RangeFloat (this.minMoveSpeed, this.maxMoveSpeed);
		if (this.trail != null) {
			// The trail time is stored because SelfDestructCoroutine sets it to 0; InitCoroutine
			// restores it.
			this.trailTime = this.trail.time;
		}
		RoomPowerVFX.VFXCount++;
	}

	public void Init (ModuleSlot targetSlot)
	{
		this.targetSlot = targetSlot;
		this.Init (targetSlot.transform.position);
	}

	public void Init (Vector3 destPos)
	{
		base.StartCoroutine (this.InitCoroutine (destPos));
	}

	private IEnumerator InitCoroutine (Vector3 destPos)
	{
		// On a recycled instance the trail time is still 0 here; it is restored only after one
		// frame with the Mover disabled.
		this.mover.enabled = false;
		yield return null;
		if (this.trail != null) {
			this.trail.time = this.trailTime;
		}
		if (this.particles != null) {
			this.particles.Play ();
		}
		this.mover.enabled = true;
		this.mover.MoveToPosition (destPos, new MoveTargetReachedHandler (this.OnMoveTargetReached), false, 0f);
		yield break;
	}

	private void OnMoveTargetReached ()
	{
		if (this.targetSlot != null) {
			this.targetSlot.PlayPowerVFX ();
		}
		if (this.particles != null) {
			this.particles.Stop (true);
		}
		// Invoked by method name, so renaming SelfDestruct breaks the delayed call.
		base.Invoke ("SelfDestruct", this.destroyDelay);
	}

	public void SelfDestruct ()
	{
		// Unity cannot start coroutines on an inactive GameObject.
		if (!base.gameObject.activeSelf) {
			return;
		}
		base.StartCoroutine (this.SelfDestructCoroutine ());
	}

	private IEnumerator SelfDestructCoroutine ()
	{
		if (this.trail != null) {
			this.trail.time = 0f;
		}
		if (this.particles != null) {
			this.particles.Stop (true);
			this.particles.Clear (true);
		}
		this.mover.enabled = false;
		// Waits one frame after clearing trail and particles before the object goes back to the
		// pool.
		yield return null;
		GameObjectPoolManager goPoolManager = SingletonManager.Get<GameObjectPoolManager> (true);
		goPoolManager.Recycle (base.gameObject);
		RoomPowerVFX.VFXCount--;
		yield break;
	}

	public static int VFXCount { get; private set; }

	[SerializeField]
	private float minMoveSpeed;

	[SerializeField]
	private float maxMoveSpeed;

	[SerializeField]
	private float destroyDelay;

	[SerializeField]
	private ParticleSystem particles;

	[SerializeField]
	private TrailRenderer trail;

	private Mover mover;

	/// <summary>
	/// Stays null when Init(Vector3) is called directly, so no slot effect plays on arrival.
	/// </summary>
	private ModuleSlot targetSlot;

	private float trailTime;
}
