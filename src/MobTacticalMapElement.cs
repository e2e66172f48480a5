/*
 * A map marker shows only while the base check passes and the mob is displayed.
 */
using UnityEngine;

public class MobTacticalMapElement : TacticalMapElement
{
       protected override bool ShouldBeDisplayed()
       {
              return base.ShouldBeDisplayed() && this.mob.IsDisplayed;
       }

       [SerializeField]
       private Mob mob;
}
