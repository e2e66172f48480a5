/*
 * Spins the object about its own position around axis, scaling rotationSpeed degrees by
 * DungeonsApplication.GetRealtimeDelta() each frame.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    [SerializeField]
    private float rotationSpeed;

    [SerializeField]
    private Vector3 axis = Vector3.up;

    private void Update()
    {
        this.transform.RotateAround(this.transform.position, axis, rotationSpeed * DungeonsApplication.GetRealtimeDelta());
    }
}
