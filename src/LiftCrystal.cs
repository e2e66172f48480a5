/*
 * Plays a lift's crystal and base animations, loading level-one clips for the Dungeon's current
 * crystal type on each Show; Hide stops both. The Dungeon is fetched once, on first use.
 */
using UnityEngine;

public class LiftCrystal : MonoBehaviour {
    [SerializeField]
    private SpriteAnimationRuntime2 crystalAnim;
    [SerializeField]
    private SpriteAnimationRuntime2 baseAnim;

    private Dungeon dungeon;

    public void Show()
    {
        if (dungeon == null)
            dungeon = SingletonManager.Get<Dungeon>();
        crystalAnim.OverrideClipsFromPath("SpriteAnimations/Modules/" + SimulationProperties.SpecialModule_Crystal + "_" + dungeon.CrystalType +"/LVL1");
        crystalAnim.Play();
        baseAnim.Play();
    }

    public void Hide()
    {
        crystalAnim.Stop();
        baseAnim.Stop();
    }
}
