/*
 * Key-driven test harness: pressing 1, 2 or 3 logs a marker, sets the Direction float of the
 * SpriteAnimationRuntime2 component found in Awake to 0, 1 or 2, and then fires its attack
 * trigger.
 */
using Cyrotor;
using UnityEngine;

public class SpriteAnimationTest : MonoBehaviour
{
    SpriteAnimationRuntime2 anim;

    public SpriteAnimationTest()
    {}

	void Awake()
	{
		anim = GetComponent<SpriteAnimationRuntime2>();
	}

    void Update()
    {
        if (Input.GetKeyDown (KeyCode.Alpha1)) {
            Diagnostics.Log("TEST1");
            anim.SetFloat (SpriteAnimationFloat.Direction, 0);
            anim.Trigger (SpriteAnimationTrigger.OnAttack);
        }
        if (Input.GetKeyDown (KeyCode.Alpha2)) {
            Diagnostics.Log("TEST2");
            anim.SetFloat (SpriteAnimationFloat.Direction, 1);
            anim.Trigger (SpriteAnimationTrigger.OnAttack);
        }
        if (Input.GetKeyDown (KeyCode.Alpha3)) {
            Diagnostics.Log("TEST3");
            anim.SetFloat (SpriteAnimationFloat.Direction, 2);
            anim.Trigger (SpriteAnimationTrigger.OnAttack);
        }
    }

}
