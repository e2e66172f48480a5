/*
 * Exposes a read-only door tag string set in the inspector.
 */
using UnityEngine;

public class DoorPlug : MonoBehaviour
{
	[SerializeField]
	private string doorTag;

	public string DoorTag
	{
		get
		{
			return this.doorTag;
		}
	}
}
