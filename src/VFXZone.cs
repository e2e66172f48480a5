/*
 * Sizes particle effects to a room's box-shaped zone. Init reads the BoxCollider size once,
 * derives an X/Y scale and an emission multiplier from it, and then destroys the collider.
 * AdaptVFXToRoom instantiates a particle prefab as a child at the box center with those values
 * applied.
 */
using System;
using Cyrotor;
using UnityEngine;

public class VFXZone : MonoBehaviour
{
	public void Init ()
	{
		this.room = base.GetComponentInParent<Room> ();
		this.boxCollider = (base.GetComponent<Collider> () as BoxCollider);
		if (this.boxCollider == null) {
			Diagnostics.LogError ("VFXZone of room " + this.room.name + " has no BoxCollider component.");
			return;
		}
		Vector3 size = this.boxCollider.size;
		// Scales grow with the square of the box width and depth. Example: size.x 20 and
		// coefficient.x 5 give 20*20*5/1000 = 2.
		this.particleScaleX = size.x * size.x * this.fogSizeCoefficient.x / 1000f;
		this.particleScaleY = size.z * size.z * this.fogSizeCoefficient.y / 1000f;
		// DefaultSize clamps each scale into [min, max]. Example: min 1 and max 1.5 turn 2 into
		// 1.5.
		if (this.DefaultSize) {
			this.particleScaleX = Mathf.Min (this.fogSizeMax.x, Mathf.Max (this.fogSizeMin.x, this.particleScaleX));
			this.particleScaleY = Mathf.Min (this.fogSizeMax.y, Mathf.Max (this.fogSizeMin.y, this.particleScaleY));
		}
		// Boxes at or above bigSize get their scale multiplied by bigSizeReduction.
		if (size.x >= this.bigSize) {
			this.particleScaleX *= this.bigSizeReduction;
		}
		if (size.y >= this.bigSize) {
			this.particleScaleY *= this.bigSizeReduction;
		}
		// The emission multiplier scales with floor area. Example: 20 by 30 with coefficient 2
		// gives 20*30*2/1000 = 1.2.
		this.fogMult = size.x * size.z * this.fogDensityCoefficient / 1000f;
		this.isInit = true;
		// Unity defers Destroy until the end of the frame; the collider is removed once its size
		// has been read.
		UnityEngine.Object.Destroy (this.boxCollider);
	}

	public ParticleSystem AdaptVFXToRoom (GameObject particlePfb, bool ignoreSubEmitters = false)
	{
		if (!this.isInit) {
			// Initialises lazily on first use.
			this.Init ();
		}
		GameObject gameObject = UnityEngine.Object.Instantiate (particlePfb, base.transform.position, Quaternion.identity) as GameObject;
		ParticleSystem component = gameObject.GetComponent<ParticleSystem> ();
		component.transform.parent = base.transform;
		component.transform.rotation = particlePfb.transform.rotation;
		// Placed at the box center plus the prefab's own local offset.
		component.transform.localPosition = this.boxCollider.center + particlePfb.transform.localPosition;
		// The prefab's z scale is kept.
		component.transform.localScale = new Vector3 (this.particleScaleX, this.particleScaleY, component.transform.localScale.z);
		ParticleSystem[] componentsInChildren = component.GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem particleSystem in componentsInChildren) {
			// With ignoreSubEmitters, children whose emission is disabled keep their rate, while
			// the root is always scaled. Example: rate 10 and fogMult 1.2 give 12.
			if (!ignoreSubEmitters || particleSystem.enableEmission || particleSystem == component) {
				particleSystem.emissionRate *= this.fogMult;
			}
		}
		return component;
	}

	[SerializeField]
	private Vector2 fogSizeCoefficient;

	[SerializeField]
	private Vector2 fogSizeMin;

	[SerializeField]
	private Vector2 fogSizeMax;

	[SerializeField]
	private float bigSize;

	[SerializeField]
	private float bigSizeReduction;

	[SerializeField]
	private float fogDensityCoefficient;

	/// <summary>
	/// Set from code before Init to turn on clamping; it is not saved with the component.
	/// </summary>
	[NonSerialized]
	public bool DefaultSize;

	private Room room;

	private float particleScaleX;

	private float particleScaleY;

	private float fogMult;

	private BoxCollider boxCollider;

	private bool isInit;
}
