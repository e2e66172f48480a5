/*
 * On Awake, sets only the local Y position to the configured value, leaving X and Z unchanged.
 */
using UnityEngine;

public class YLocalPositionAutoSetter : MonoBehaviour
{
	private void Awake()
	{
		base.transform.localPosition += (this.yLocalPosition - base.transform.localPosition.y) * Vector3.up;
	}

	[SerializeField]
	private float yLocalPosition;
}
