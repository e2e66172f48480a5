/*
 * Sets the object's local scale to the configured vector once, at Start.
 */
using UnityEngine;

public class ScaleOnStart : MonoBehaviour
{
    [SerializeField]
    private Vector3 scale;

    private void Start()
    {
        this.transform.localScale = this.scale;
    }
}
