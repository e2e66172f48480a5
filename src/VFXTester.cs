/*
 * Test component that, on start, uses iTween to move its object back and forth along the Z axis,
 * in three-second linear legs that repeat ping-pong style.
 */
using System.Collections;
using UnityEngine;

public class VFXTester : MonoBehaviour
{
    private void Start()
    {
		Hashtable hashtable = new Hashtable();
		// Example: forward (0,0,1) times 256 times -1 gives a move amount of (0,0,-256).
		hashtable.Add("amount", Vector3.forward * 256f * -1f);
		hashtable.Add("time", 3f);
		hashtable.Add("easetype", iTween.EaseType.linear);
		hashtable.Add("looptype", iTween.LoopType.pingPong);
        iTween.MoveBy(base.gameObject, hashtable);
    }
}
