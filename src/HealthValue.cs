/*
 * Component whose Start and Update do nothing, so it has no runtime behaviour.
 */
using UnityEngine;

public class HealthValue : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
