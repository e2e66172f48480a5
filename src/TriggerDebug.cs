/*
 * Debug component that logs each trigger entry and each collision entry on its object, passing the
 * game object as context with every log call.
 */
using Cyrotor;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TriggerDebug : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		// The other collider is joined into the message through string conversion, so the message
		// shows its default string form.
		Diagnostics.Log(string.Concat(new object[]
		{
			"OnTriggerEnter other=",
			other
		}), new object[]
		{
			base.gameObject
		});
	}

	private void OnCollisionEnter(Collision collision)
	{
		Diagnostics.Log("OnCollisionEnter other=" + collision.rigidbody.name, new object[]
		{
			base.gameObject
		});
	}
}
