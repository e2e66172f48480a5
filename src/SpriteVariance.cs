/*
 * Creates one of several variant prefabs as a child of a container, with its local position and
 * rotation reset.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpriteVariance : MonoBehaviour
{
    [SerializeField]
    private GameObject[] spriteVariants;

    [SerializeField]
    private GameObject spriteContainer;

	public SpriteVariance()
	{
	}

    /// <summary>
    /// The index wraps by the number of variants, so 7 with 3 variants picks variant 1. It must not
    /// be negative, because C#'s % keeps the sign of the left operand.
    /// </summary>
    public void Init(int spriteIndex)
    {
        GameObject gameObject = Object.Instantiate<GameObject>(this.spriteVariants[spriteIndex % this.spriteVariants.Length]);
        gameObject.transform.parent = this.spriteContainer.transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
    }

}
