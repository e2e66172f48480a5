/*
 * Dust pickup dropped in a room. It homes in on the nearest local recruited hero in that room,
 * credits its amount to the dungeon on capture, then disables itself and is destroyed after
 * destroyDelay. Init must run before the first Update, since Update uses the dungeon and the room
 * set there.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class MobDustLoot : MonoBehaviour
{
       public float DustAmount { get; private set; }

       public Room ParentRoom { get; private set; }

       public void Init(float dustAmount, Room parentRoom)
       {
              this.DustAmount = dustAmount;
              this.ParentRoom = parentRoom;
              this.dungeon = SingletonManager.Get<Dungeon>(true);
       }

       private void Awake()
       {
              this.audioEmitter = base.GetComponent<AudioEmitter>();
       }

       private void Update()
       {
              // A target is chosen only when none is held, or once the held one is destroyed. Only
              // heroes in the same room qualify, and squared distances pick the closest.
              if (this.heroTarget == null)
              {
                     this.heroTarget = null;
                     float closestSqrDistance = float.PositiveInfinity;
                     for (int i = 0; i < Hero.LocalPlayerActiveRecruitedHeroes.Count; i++)
                     {
                           this._hero = Hero.LocalPlayerActiveRecruitedHeroes[i];
                           if (this._hero.RoomElement.ParentRoom == this.ParentRoom)
                           {
                                  float sqrDistance = this.dungeon.GetSqrDistance(base.transform.position, this._hero.transform.position);
                                  if (sqrDistance < closestSqrDistance)
                                  {
                                         this.heroTarget = this._hero;
                                         closestSqrDistance = sqrDistance;
                                  }
                           }
                     }
              }
              // With no hero in the room, the pickup waits in place.
              if (this.heroTarget == null)
              {
                     return;
              }
              // Capture compares squared distances, so captureDist is squared to match.
              if (this.dungeon.GetSqrDistance(base.transform.position, this.heroTarget.transform.position) <= this.captureDist * this.captureDist)
              {
                     this.dungeon.AddDust(this.DustAmount, true, true);
                     this.audioEmitter.PlayEvent("Master/Environment/CollectDust", new object[0]);
                     SingletonManager.Get<MainGameScreen>(true).DisplayFIDSGameFeedback(this.DustAmount, SimulationProperties.Dust, base.transform);
                     // Disabling the component stops further captures while the delayed destroy is
                     // pending.
                     base.enabled = false;
                     UnityEngine.Object.Destroy(base.gameObject, this.destroyDelay);
              }
              else
              {
                     Vector3 toTarget = this.heroTarget.transform.position - base.transform.position;
                     float magnitude = toTarget.magnitude;
                     float maxStep = Time.deltaTime * this.moveSpeed;
                     // The step is clamped to the remaining distance so the pickup never
                     // overshoots. For example, a distance of 0.5 at speed 10 with a 0.1 s frame
                     // allows 1, so the step is 0.5 and the pickup lands on the hero.
                     float step = Mathf.Min(magnitude, maxStep);
                     base.transform.position += toTarget * (step / magnitude);
              }
       }

       [SerializeField]
       private float moveSpeed;

       [SerializeField]
       private float captureDist;

       [SerializeField]
       private float destroyDelay;

       private Hero heroTarget;

       private AudioEmitter audioEmitter;

       private Dungeon dungeon;

       private Hero _hero;
}
