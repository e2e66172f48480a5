/*
 * Loads clips from a folder named after the hero with its "Hero_" prefix removed, and terminates
 * the whole Ending once its sequence finishes.
 */
using UnityEngine;

public class EndingHero : EndingEntity
{

    public override void BindAndShow(string heroName)
    {
        SpriteAnimation.OverrideClipsFromPath("SpriteAnimations/Hero/" + heroName.Replace("Hero_", string.Empty));
        base.BindAndShow(heroName);
    }

    protected override void OnAnimSequenceOver()
    {
        base.OnAnimSequenceOver();

        Ending ending = SingletonManager.Get<Ending>(true);
        ending.Terminate();
    }

}
