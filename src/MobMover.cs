/*
 * A tamed mob moves at its tamer's real move speed so it keeps pace; untamed mobs use the base
 * speed.
 */
using UnityEngine;

public class MobMover : Mover
{
       protected override void Awake()
       {
              base.Awake();
              this.mob = base.GetComponent<Mob>();
       }

       protected override float GetMoveSpeed()
       {
              if (this.mob.Tamer != null)
              {
                     return this.mob.Tamer.GetSimPropertyValue(SimulationProperties.MoveSpeedReal);
              }
              return base.GetMoveSpeed();
       }

       private Mob mob;
}
