/*
 * Keeps each hero's record of attacking mobs in step with this attacker's target: it unregisters
 * the mob from the previous target's Hero and registers it with the new one.
 */
using Cyrotor;
using UnityEngine;

public class MobAttacker : Attacker
{
       protected override void OnTargetChanged(AITarget previousTarget, AITarget newTarget)
       {
              base.OnTargetChanged(previousTarget, newTarget);
              // Targets without a Hero component, such as doors or other mobs, are skipped.
              if (previousTarget != null)
              {
                     Hero component = previousTarget.GetComponent<Hero>();
                     if (component != null)
                     {
                           component.UnregisterAttackingMob(this.mob);
                     }
              }
              if (newTarget != null)
              {
                     Hero component2 = newTarget.GetComponent<Hero>();
                     if (component2 != null)
                     {
                           component2.RegisterAttackingMob(this.mob);
                     }
              }
       }
}
