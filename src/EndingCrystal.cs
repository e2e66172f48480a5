/*
 * Loads crystal sprite clips from a path built from the crystal module and entity names, then
 * plays the shared ending sequence.
 */
using UnityEngine;

public class EndingCrystal : EndingEntity
{
    public override void BindAndShow(string entityName)
    {
        SpriteAnimation.OverrideClipsFromPath("SpriteAnimations/Modules/" + SimulationProperties.SpecialModule_Crystal + "_" + entityName + "/LVL1");
        base.BindAndShow(entityName);
    }
}
