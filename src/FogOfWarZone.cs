/*
 * Creates a room's fog particle system when the zone starts. It places the particles at the zone's
 * box collider, scales their size and emission to the box area, then destroys the collider once it
 * has been measured, so this setup runs only once. Stop and Play later drive the particles this
 * setup created.
 */
using Cyrotor;
using UnityEngine;

public class FogOfWarZone : MonoBehaviour
{
    [SerializeField]
    private GameObject fogParticulesPfb;

    [SerializeField]
    private Vector2 fogSizeCoefficient;

    [SerializeField]
    private Vector2 fogSizeMin;

    [SerializeField]
    private Vector2 fogSizeMax;

    [SerializeField]
    private float fogDensityCoefficient;

    public bool DefaultSize;

    private Room room;
    private ParticleSystem fogParticles;

    public void Start()
    {
        this.room = GetComponentInParent<Room>();

        this.fogParticles = (Instantiate(this.fogParticulesPfb, this.transform.position, Quaternion.identity) as GameObject).GetComponent<ParticleSystem>();
        if (fogParticles == null)
        {
            Diagnostics.LogError("Fog of war particles prefab of room " + this.room.name + " has no ParticleSystem component.");
            return;
        }

        var collider = GetComponent<Collider>() as BoxCollider;
        this.fogParticles.transform.parent = this.transform;
        this.fogParticles.transform.rotation = this.fogParticulesPfb.transform.rotation;
        // The particles sit at the collider centre plus the prefab's own local offset, and keep
        // the prefab's rotation.
        this.fogParticles.transform.localPosition = collider.center + this.fogParticulesPfb.transform.localPosition;

        // Adapte size and density to room area
        Vector3 size = collider.size;
        // Size grows with the square of the box side; for example, a side of 100 with a
        // coefficient of 2 gives 100 × 100 × 2 / 1000 = 20.
        float sizeX = size.x * size.x * fogSizeCoefficient.x / 1000f;
        float sizeZ = size.z * size.z * fogSizeCoefficient.y / 1000f;

        // Only zones flagged DefaultSize are clamped to the min and max range.
        if (DefaultSize)
        {
            // Min max values
            sizeX = Mathf.Min(fogSizeMax.x, Mathf.Max(fogSizeMin.x, sizeX));
            sizeZ = Mathf.Min(fogSizeMax.y, Mathf.Max(fogSizeMin.y, sizeZ));
        }

        // Slightly reduce fog size for the largest rooms
        if (size.x >= 250)
        {
            sizeX *= 0.9f;
        }
        if (size.z >= 250)
        {
            sizeZ *= 0.9f;
        }

        this.fogParticles.transform.localScale = new Vector3(sizeX, sizeZ, this.fogParticles.transform.localScale.z);
        // Emission follows the box area; for example, 100 × 50 with a density of 4 gives 20
        // particles per second.
        this.fogParticles.emissionRate = size.x * size.z * fogDensityCoefficient / 1000f;

        Destroy(collider);
    }

    public void StopParticules(bool withChildren = true)
    {
        this.fogParticles.Stop(withChildren);
    }

    public void PlayParticules(bool withChildren = true)
    {
        this.fogParticles.Play(withChildren);
    }
}
