/*
 * Defense spot that sets up its sibling components when a room initialises it, and clears cached
 * AI targets that refer to it when destroyed.
 */
using UnityEngine;

public class RoomDefenseSpot : MonoBehaviour
{
	/// <summary>
	/// Requires RoomElement, UniqueID and AITarget on the same GameObject.
	/// </summary>
	public void Init (Room parentRoom)
	{
		GetComponent<RoomElement> ().SetParentRoom (parentRoom);
		GetComponent<UniqueID> ().RequestUniqueID ();
		GetComponent<AITarget> ().Init (this);
	}

	private void OnDestroy ()
	{
		// The network manager can be missing during teardown, so it is null-checked.
		GameNetworkManager safeSingletonManagerGet = SingletonManager.Get<GameNetworkManager> (true);
		if (safeSingletonManagerGet != null) {
			safeSingletonManagerGet.ClearCachedAITargets (this);
		}
	}
}
