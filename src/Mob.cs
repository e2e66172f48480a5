/*
 * Mob is a networked dungeon enemy built on HeroMobCommon. Init gives it a class descriptor, a
 * config, its components and a room, and adds it to the static ActiveMobs list. Room changes drive
 * Show and Hide, which call Optimize to set shadow casting and the AI tick rate from mob counts.
 * On the owning peer, Update runs an idle timer that broadcasts level-ups and switches the
 * troubled state on and off. Taming moves ownership to the hero's player and raises the tame level
 * as hit targets die. OnDeath leaves the room and the list and starts the death animation, whose
 * end event destroys the object.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Mob : HeroMobCommon
{
       public event MobDeathHandler OnMobDeath;

       public event Action OnTameLevelUp;

       /// <summary>
       /// Shadow caps used by Optimize: a displayed mob casts a shadow only while at most 50 mobs
       /// are active and its room holds at most 5.
       /// </summary>
       private static readonly int maxMobShadowPerRoom = 5;

       private static readonly int maxTotalMobShadow = 50;

       /// <summary>
       /// AI tick caps used by Optimize. For example, 30 active mobs with 3 in the room still cast
       /// shadows (30 &lt;= 50, 3 &lt;= 5) but use the slow tick (30 &gt; 25).
       /// </summary>
       private static readonly int maxNormalAIFreqMobPerRoom = 10;

       private static readonly int maxTotalNormalAIFreqMob = 25;

       /// <summary>
       /// Created on first access. Mobs are added in Init and removed when tamed or killed, so
       /// tamed mobs are not counted by Optimize.
       /// </summary>
       public static List<Mob> ActiveMobs
       {
              get
              {
                     if (Mob.activeMobs == null)
                     {
                           Mob.activeMobs = new List<Mob>();
                     }
                     return Mob.activeMobs;
              }
              private set
              {
                     Mob.activeMobs = value;
              }
       }

       public Mover MoverCpnt { get; private set; }

       public MobClassConfig Config { get; private set; }

       public MovableAITarget AttackTargetCpnt { get; private set; }

       public string ClassDescName
       {
              get
              {
                     return this.classDescName;
              }
       }

       public Attacker AttackerCpnt
       {
              get
              {
                     return this.attackerCpnt;
              }
       }

       public MobAI AICpnt
       {
              get
              {
                     return this.aiCpnt;
              }
       }

       public bool IsDisplayed { get; private set; }

       public Hero Tamer { get; private set; }

       public int TameLevel { get; protected set; }

       public int TameKillCount { get; set; }

       /// <summary>
       /// Stores the descriptor's name, which later keys the MobClassConfig lookup. It also
       /// prefixes the GameObject name with the class minus "Mob_", so class "Mob_Foo" on object
       /// "Bar" gives "Foo_Bar".
       /// </summary>
       private void SetClass(StaticString mobClassName)
       {
              SimulationDescriptor simulationDescriptor = SimMonoBehaviour.GetDBDescriptorByName(mobClassName);
              this.classDescName = (string)simulationDescriptor.Name;
              string shortClassName = simulationDescriptor.Name.ToString().Replace("Mob_", string.Empty);
              this.name = shortClassName + "_" + this.name;
              this.AddSimDescriptor(simulationDescriptor, true);
       }

       /// <summary>
       /// Caches sibling components and takes the sprite renderer from spriteAnim's renderer. It
       /// hooks health death to OnDeath and the level-up end event to the clip swap. Every mob
       /// starts at level 1.
       /// </summary>
       protected override void Awake()
       {
              base.Awake();
              this.spriteRnd = ((this.spriteAnim.GetComponent<Renderer>() as SpriteRenderer));
              this.MoverCpnt = base.GetComponent<Mover>();
              this.attackerCpnt = base.GetComponent<Attacker>();
              this.aiCpnt = base.GetComponent<MobAI>();
              this.audioEmitter = base.GetComponent<AudioEmitter>();
              this.AttackTargetCpnt = base.GetComponent<MovableAITarget>();
              this.selfLight = base.GetComponentInChildren<CleanLight>();
              this.achievementManager = SingletonManager.Get<AchievementManagerDOTE>(true);
              this.HealthCpnt.OnDeath += new Health.DeathHandler(this.OnDeath);
              this.Level = 1;
              this.spriteAnim.MonitorAnimEvent("OnLevelUpEnd", new SpriteAnimationRuntime2.AnimEventHandler(this.OnLevelUpEndAnimEvent));
       }

       /// <summary>
       /// base.Init runs first so NetSyncElement exists before OnOwnerChanged is hooked. SetClass
       /// must come before the config lookup. The mob joins ActiveMobs before UpdateGamePhase and
       /// Optimize, so both count it.
       /// </summary>
       public void Init(ulong ownerPlayerID, StaticString mobClassName, Room spawnRoom, SimulationDescriptor additionalSimDesc = null)
       {
              base.Init(ownerPlayerID);
              this.NetSyncElement.OnOwnerChanged += new NetSyncElement.OwnerChangedHandler(this.OnOwnerChanged);
              this.SetClass(mobClassName);
              if (additionalSimDesc != null)
              {
                     this.AddSimDescriptor(additionalSimDesc, true);
              }
              this.dungeon = SingletonManager.Get<Dungeon>(true);
              this.delayUpTimer = 0f;
              Mob.ActiveMobs.Add(this);
              this.dungeon.UpdateGamePhase();
              this.spriteAnim.Play(false);
              this.spriteAnim.MonitorAnimEvent("OnDeathEnd", new SpriteAnimationRuntime2.AnimEventHandler(this.OnDeathEndAnimEvent));
              base.transform.position += 0.001f * Vector3.up;
              spawnRoom.OnMobEnter(this, false);
              this.HealthCpnt.InitHealth(false);
              MobClassConfig mobClassConfig = Databases.GetDatabase<MobClassConfig>(false).GetValue(this.classDescName);
              this.Config = mobClassConfig;
              this.maxLevel = mobClassConfig.MaxLevel;
              this.UpdateAnimNamePrefix();
              this.attackerCpnt.Init(mobClassConfig.AttackType);
              // Only the owner runs the AI. Other peers leave it uninitialized until
              // OnOwnerChanged makes them owner.
              if (this.NetSyncElement.IsOwnedByLocalPlayer())
              {
                     this.aiCpnt.Init(this.classDescName, true);
              }
              this.AttackTargetCpnt.Init(true, mobClassConfig.AITargetType);
              // Immobile classes get their mover fully disabled. The null check covers mobs with
              // no Mover component.
              if (mobClassConfig.Immobile && this.MoverCpnt != null)
              {
                     this.MoverCpnt.CanMove = false;
                     this.MoverCpnt.enabled = false;
              }
              // The light is registered with the room so OnDeath can remove it. When the config
              // has no light, the child light object is destroyed and selfLight is used again only
              // under the same SelfLight flag.
              if (this.Config.SelfLight)
              {
                     this.RoomElement.ParentRoom.CleanLights.Add(this.selfLight);
                     this.selfLight.GetComponentInChildren<Light>().enabled = true;
              }
              else
              {
                     UnityEngine.Object.Destroy(this.selfLight.gameObject);
              }
              // Loads the per-level clip set, for example "SpriteAnimations/Mob/Foo/LVL1" for
              // class "Mob_Foo" at level 1. OnLevelUpEndAnimEvent rebuilds the same path after
              // each level-up.
              this.spriteAnim.OverrideClipsFromPath("SpriteAnimations/Mob/" + this.Config.Name.ToString().Replace("Mob_", string.Empty) + "/LVL" + this.Level, false);
              if (!string.IsNullOrEmpty(mobClassConfig.NotificationIcon))
              {
                     AnimationClip animationClip = Resources.Load<AnimationClip>("SpriteAnimations/OffscreenMarkers/" + mobClassConfig.NotificationIcon);
                     // A missing clip only logs an error and leaves spawnMarker null. Tame and
                     // OnDeath both check spawnMarker before hiding it.
                     if (animationClip == null)
                     {
                           Diagnostics.LogError(this.name + " can't find notification icon: " + mobClassConfig.NotificationIcon, new object[0]);
                     }
                     else
                     {
                           this.spawnIconData = default(OffscreenMarker.OffscreenMarkerData);
                           this.spawnIconData.IconAnim = animationClip;
                           this.spawnIconData.Duration = mobClassConfig.NotificationDuration;
                           // The countdown is shown only for a positive duration.
                           this.spawnIconData.ShowTimer = (mobClassConfig.NotificationDuration > 0f);
                           this.spawnIconData.AlwaysVisible = this.Config.AlwaysVisible;
                           this.spawnMarker = this.RoomElement.ParentRoom.DisplayOffscreenMarker(this.spawnIconData);
                     }
              }
              // Builds the statistic key prefix: upper-case, "MOB_" and "_ELITE" stripped, "S_"
              // appended. "Mob_Foo_Elite" becomes "FOOS_", so elite and normal variants share
              // "FOOS_KILLED" and "FOOS_TAMED".
              this.basicMobConfigName = (this.Config.Name.ToString().ToUpper().Replace("MOB_", string.Empty).Replace("_ELITE", string.Empty) + "S_");
              this.Optimize();
       }

       /// <summary>
       /// Hidden mobs never cast shadows and always use the slow AI tick. Only this mob is
       /// re-evaluated; other mobs keep the settings from their own last call until they change
       /// room or visibility.
       /// </summary>
       private void Optimize()
       {
              bool shadowCasting = this.IsDisplayed && Mob.ActiveMobs.Count <= Mob.maxTotalMobShadow && this.RoomElement.ParentRoom.Mobs.Count <= Mob.maxMobShadowPerRoom;
              this.spriteRnd.SetShadowCasting(shadowCasting);
              bool useNormalAIFrequency = this.IsDisplayed && Mob.ActiveMobs.Count <= Mob.maxTotalNormalAIFreqMob && this.RoomElement.ParentRoom.Mobs.Count <= Mob.maxNormalAIFreqMobPerRoom;
              if (useNormalAIFrequency)
              {
                     this.aiCpnt.SetNormalTickPeriod();
              }
              else
              {
                     this.aiCpnt.SetSlowTickPeriod();
              }
       }

       /// <summary>
       /// When this peer gains ownership, the AI restarts with the troubled config if Troubled is
       /// above 0, otherwise with the class config. When it loses ownership, the AI stops and a
       /// tamed mob drops its kill-tracking handlers, because only the owner counts kills.
       /// </summary>
       private void OnOwnerChanged()
       {
              if (this.NetSyncElement.IsOwnedByLocalPlayer())
              {
                     this.aiCpnt.Init((this.GetSimPropertyValue(SimulationProperties.Troubled) <= 0f) ? this.classDescName : "Mob_Troubled", true);
              }
              else
              {
                     this.aiCpnt.IsActive = false;
                     if (this.Tamer != null)
                     {
                           this.attackerCpnt.OnHitTarget -= new Action<AITarget>(this.AttackerCpnt_OnHitTarget);
                           this.AICpnt.OnTargetChanged -= new AI.TargetChangedEventHandler(this.AICpnt_OnTargetChanged);
                     }
              }
       }

       /// <summary>
       /// Moves the content-change subscription from the old room to the new one, so only the
       /// current room drives visibility. The old room is null on first placement. Visibility is
       /// then set at once and Optimize uses the new room's mob count.
       /// </summary>
       public void ChangeCurrentRoom(Room newRoom)
       {
              if (this.RoomElement.ParentRoom != null)
              {
                     this.RoomElement.ParentRoom.OnRoomContentChanged -= new Room.RoomChangedEventHandler(this.OnCurrentRoomChanged);
              }
              this.RoomElement.SetParentRoom(newRoom);
              this.RoomElement.ParentRoom.OnRoomContentChanged += new Room.RoomChangedEventHandler(this.OnCurrentRoomChanged);
              this.OnCurrentRoomChanged();
              this.Optimize();
       }

       public void OnCurrentRoomChanged()
       {
              // Config is null-checked because this can run before Init assigns it. Tamed mobs
              // stay visible in any room.
              if (this.RoomElement.ParentRoom.ShouldDisplayMobs() || (this.Config != null && this.Config.AlwaysVisible) || this.Tamer != null)
              {
                     this.Show();
              }
              else
              {
                     this.Hide();
              }
       }

       /// <summary>
       /// Re-enables the attacks that RPC_DoLevelUp switched off when the level-up animation began.
       /// </summary>
       public void OnTransformEnded()
       {
              if (this.attackerCpnt != null)
              {
                     this.attackerCpnt.CanAttack = true;
              }
       }

       /// <summary>
       /// Built from the mob-type descriptor's name, so class "Mob_Foo" at level 3 gives
       /// "Mob_Foo_LVL3".
       /// </summary>
       public override string GetLevelDescriptorName(int level)
       {
              return (string)this.GetSimDescriptorByType(SimulationProperties.SimDescTypeMob).Name + "_LVL" + level;
       }

       public SpriteAnimDir GetAnimDirection()
       {
              return base.spriteAnim.CurrentAnimDirection;
       }

       /// <summary>
       /// Ownership moves to the tamer's player only when it differs, and the AI restarts only if
       /// the new owner is local. With ownerChanged true, the tame level, the IsTamed property and
       /// the first tame level-up are left untouched.
       /// </summary>
       public void Tame(Hero tamer, bool ownerChanged = false)
       {
              this.Tamer = tamer;
              if (tamer.NetSyncElement.OwnerPlayerID != this.NetSyncElement.OwnerPlayerID)
              {
                     this.NetSyncElement.ChangeOwner(tamer.NetSyncElement.OwnerPlayerID);
                     if (tamer.NetSyncElement.IsOwnedByLocalPlayer())
                     {
                           this.AICpnt.Init(this.ClassDescName, true);
                     }
              }
              // A mob that was attacking a door tells every peer, by its unique ID, that the door
              // lost this attacker.
              if (this.AICpnt != null && this.AICpnt.CurrentTarget != null && this.AICpnt.CurrentTarget.Type == AITargetType.Door)
              {
                     this.AICpnt.CurrentTarget.GetComponent<Door>().NetSyncElement.SendRPCToAll(UniqueIDRPC.Door_OnAttackerDied, new object[]
                     {
                         base.UniqueID.GetCategory(),
                         base.UniqueID.ID
                     });
              }
              this.attackerCpnt.StopAttack();
              this.AttackTargetCpnt.UpdateType(AITargetType.ShortRangeHero);
              this.AICpnt.UpdateAIType("TamedMob");
              // Leaving ActiveMobs removes the tamed mob from the caps in Optimize and from the
              // game-phase count.
              Mob.ActiveMobs.Remove(this);
              if (this.spawnMarker != null)
              {
                     this.spawnMarker.Hide();
              }
              // Kill tracking is hooked only on the owning peer, matching the unhook in
              // OnOwnerChanged.
              if (this.NetSyncElement.IsOwnedByLocalPlayer())
              {
                     this.attackerCpnt.OnHitTarget += new Action<AITarget>(this.AttackerCpnt_OnHitTarget);
                     this.AICpnt.OnTargetChanged += new AI.TargetChangedEventHandler(this.AICpnt_OnTargetChanged);
              }
              if (!ownerChanged)
              {
                     this.TameLevel = 0;
                     this.SetSimPropertyBaseValue(SimulationProperties.IsTamed, 1f, false);
                     this.TameLevelUp(false);
              }
              if (Hero.SelectedHeroes.Contains(tamer))
              {
                     this.Select(true);
              }
              // Switches the health bar to the hero materials and tints the map marker green. The
              // bar then stays visible while the mob is hidden.
              this.healthBarRenderer.material = this.healthBarHeroMaterial;
              this.healthBarRendererBG.material = this.healthBarHeroMaterialBG;
              this.tacticalMapElementAnim.GetComponent<SpriteRenderer>().color = Color.green;
              this.HealthCpnt.HealthBar.ShowEvenWhenHolderIsHidden = true;
              this.HealthCpnt.EligibleToInstaRegen = true;
              StaticString achievementKey = this.basicMobConfigName + "TAMED";
              // The key, for example "FOOS_TAMED", is parsed to a StatisticName. A class with no
              // matching enum member throws, and the exception is caught and logged as a warning.
              try
              {
                     StatisticName ach = achievementKey.ToEnum<StatisticName>();
                     this.achievementManager.IncrementStatistic(ach, false);
              }
              catch
              {
                     Diagnostics.LogWarning("Achievement '{0}' not set", new object[]
                     {
                         achievementKey
                     });
              }
              this.dungeon.UpdateGamePhase();
       }

       /// <summary>
       /// TameLevel holds the index of the next tame descriptor to apply; RPC_ApplyTameLevelUp
       /// advances it. Dead or destroyed mobs are refused, and so is a level past the configured
       /// maximum.
       /// </summary>
       public void TameLevelUp(bool saveRestore = false)
       {
              if (this == null || base.gameObject == null || (this.HealthCpnt != null && !this.HealthCpnt.IsAlive()))
              {
                     Diagnostics.LogWarning("Can't tame level up as mob is already dead", new object[0]);
              }
              else
              {
                     int tamedMobMaxLevel = GameConfig.GetGameConfig().TamedMobMaxLevel;
                     if (this.TameLevel > tamedMobMaxLevel)
                     {
                           Diagnostics.LogError("Tamed mob is already max level", new object[0]);
                     }
                     else
                     {
                           Diagnostics.Log("Tamed mob {0} level up to {1}", new object[]
                           {
                               base.name,
                               this.TameLevel.ToString()
                           });
                           // The health ratio is captured before the new descriptor changes max
                           // health, and the owner restores it afterwards. For example, 50 of 100
                           // is ratio 0.5, which becomes 75 of a new 150 maximum.
                           float healthRatio = 0f;
                           if (!saveRestore)
                           {
                                  healthRatio = this.HealthCpnt.GetHealthRatio();
                           }
                           // The first tame level and save restores are applied locally without an
                           // RPC. Later levels are broadcast so every peer applies them and plays
                           // the feedback.
                           if (saveRestore || this.TameLevel == 0)
                           {
                                  this.RPC_ApplyTameLevelUp(!saveRestore);
                           }
                           else
                           {
                                  this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Mob_ApplyTameLevelUp, new object[]
                                  {
                                         true
                                  });
                           }
                           if (this.NetSyncElement.IsOwnedByLocalPlayer())
                           {
                                  if (!saveRestore)
                                  {
                                         this.HealthCpnt.SetHealthRatio(healthRatio, true, false, false);
                                  }
                                  // While levels remain, the kill counter is reloaded from
                                  // TameKillCountForLevelUp. Past the maximum, the kill handlers
                                  // are removed so no further level-ups fire.
                                  if (this.TameLevel <= tamedMobMaxLevel)
                                  {
                                         this.TameKillCount = (int)this.GetSimPropertyValue(SimulationProperties.TameKillCountForLevelUp);
                                  }
                                  else
                                  {
                                         this.attackerCpnt.OnHitTarget -= new Action<AITarget>(this.AttackerCpnt_OnHitTarget);
                                         this.AICpnt.OnTargetChanged -= new AI.TargetChangedEventHandler(this.AICpnt_OnTargetChanged);
                                  }
                           }
                           if (this.OnTameLevelUp != null)
                           {
                                  this.OnTameLevelUp();
                           }
                     }
              }
       }

       /// <summary>
       /// Level-up feedback plays only for levels after the first, and never during a save restore.
       /// </summary>
       private void RPC_ApplyTameLevelUp(bool feedback)
       {
              if (feedback && this.TameLevel > 0 && this.levelUpSpriteAnim != null)
              {
                     this.levelUpSpriteAnim.Trigger(SpriteAnimationTrigger.OnLevelUp, true, true);
              }
              int tamedMobMaxLevel = GameConfig.GetGameConfig().TamedMobMaxLevel;
              // The descriptor cache is static and shared by all mobs. It is built once with max+1
              // slots, "TamedMob_LVL0" through "TamedMob_LVL<max>", from the maximum read on the
              // first call. Missing descriptors are logged and left null, and null slots are
              // skipped when applied.
              if (Mob.tamedMobLevelDescriptors == null)
              {
                     Mob.tamedMobLevelDescriptors = new SimulationDescriptor[tamedMobMaxLevel + 1];
                     for (int i = 0; i <= tamedMobMaxLevel; i++)
                     {
                           SimulationDescriptor levelDescriptor = SimMonoBehaviour.GetDBDescriptorByName("TamedMob_LVL" + i);
                           if (levelDescriptor != null)
                           {
                                  Mob.tamedMobLevelDescriptors[i] = levelDescriptor;
                           }
                           else
                           {
                                  Diagnostics.LogError("Cannot find descriptor {0}", new object[]
                                  {
                                         "TamedMob_LVL" + i
                                  });
                           }
                     }
              }
              if (Mob.tamedMobLevelDescriptors.Length <= this.TameLevel)
              {
                     Diagnostics.LogError("Mob.tamedMobLevelDescriptors does not contain a descritor for level " + this.TameLevel, new object[0]);
              }
              else
              {
                     // Post-increment applies the descriptor for the current level, then advances.
                     // At TameLevel 0, TamedMob_LVL0 is added and TameLevel becomes 1.
                     SimulationDescriptor simulationDescriptor = Mob.tamedMobLevelDescriptors[this.TameLevel++];
                     if (simulationDescriptor != null)
                     {
                           this.AddSimDescriptor(simulationDescriptor, true);
                     }
              }
       }

       public void Select(bool selected)
       {
              this.selectorRenderer.enabled = selected;
       }

       /// <summary>
       /// When a tamed mob switches target, it unsubscribes from the abandoned mob's death, so a
       /// kill made by others no longer counts.
       /// </summary>
       private void AICpnt_OnTargetChanged(AITarget previousTarget, AITarget newTarget)
       {
              if (previousTarget != null && previousTarget.Mob != null)
              {
                     previousTarget.Mob.OnMobDeath -= new MobDeathHandler(this.Mob_OnMobDeath);
              }
       }

       private void AttackerCpnt_OnHitTarget(AITarget target)
       {
              // Subscribes to a newly hit mob's death, never to its own. Removing before adding
              // keeps a single subscription when a target is hit again later. previousTargetHit
              // skips this work on repeated hits to the same target.
              if (this.previousTargetHit != target && target != null && target != null && target.Mob != null && target.Mob != this)
              {
                     target.Mob.OnMobDeath -= new MobDeathHandler(this.Mob_OnMobDeath);
                     target.Mob.OnMobDeath += new MobDeathHandler(this.Mob_OnMobDeath);
                     this.previousTargetHit = target;
              }
       }

       /// <summary>
       /// Each tracked death lowers the counter, and reaching 0 or below triggers a tame level-up,
       /// which reloads it. For example, a counter of 2 becomes 1 after one kill and 0 after the
       /// next, which levels the mob up. The handler then detaches from the dead mob.
       /// </summary>
       private void Mob_OnMobDeath(Mob mob)
       {
              this.TameKillCount--;
              if (this.TameKillCount <= 0)
              {
                     this.TameLevelUp(false);
              }
              if (mob != null)
              {
                     mob.OnMobDeath -= new MobDeathHandler(this.Mob_OnMobDeath);
              }
       }

       protected override void Update()
       {
              base.Update();
              // The level timer runs only on the owner, below maxLevel and while the mob has no
              // attack target. It pauses rather than resets while the mob fights. After death,
              // delayUpTimer is -1 and the timer stops for good.
              if (this.NetSyncElement.IsOwnedByLocalPlayer() && this.Level < this.maxLevel && this.delayUpTimer >= 0f && (this.attackerCpnt == null || this.attackerCpnt.Target == null))
              {
                     this.delayUpTimer += Time.deltaTime;
                     // With DelayUp at 10, ten seconds of idle frames broadcast one level-up and
                     // restart the count from 0.
                     if (this.delayUpTimer >= this.GetSimPropertyValue(SimulationProperties.DelayUp))
                     {
                           this.LevelUp();
                           this.delayUpTimer = 0f;
                     }
              }
              bool isTroubled = this.GetSimPropertyValue(SimulationProperties.Troubled) > 0f;
              // Entering the troubled state (untamed mobs only) backs up the target type and, on
              // the owner, the AI config, so the exit branch can restore them.
              if (this.AttackTargetCpnt.Type != AITargetType.Troubled && isTroubled && this.Tamer == null)
              {
                     this.attackTargetTypeBackup = this.AttackTargetCpnt.Type;
                     this.AttackTargetCpnt.UpdateType(AITargetType.Troubled);
                     if (this.NetSyncElement.IsOwnedByLocalPlayer())
                     {
                           this.aiConfigNameBackup = this.aiCpnt.AIConfigName;
                           this.aiCpnt.UpdateAIType("Mob_Troubled");
                     }
                     // The troubled effect is instantiated once, parented to the mob, and reused.
                     // It plays only while the mob is alive.
                     if (this.troubledVFX == null)
                     {
                           this.troubledVFX = ((GameObject)UnityEngine.Object.Instantiate(this.troubledVFXPfb, base.transform.position, Quaternion.identity)).GetComponent<ParticleSystem>();
                           this.troubledVFX.transform.parent = base.transform;
                     }
                     if (this.HealthCpnt.IsAlive())
                     {
                           this.troubledVFX.Play(true);
                     }
              }
              else if (this.AttackTargetCpnt.Type == AITargetType.Troubled && !isTroubled)
              {
                     this.AttackTargetCpnt.UpdateType(this.attackTargetTypeBackup);
                     if (this.NetSyncElement.IsOwnedByLocalPlayer())
                     {
                           this.aiCpnt.UpdateAIType(this.aiConfigNameBackup);
                           this.aiConfigNameBackup = null;
                     }
                     if (this.troubledVFX != null)
                     {
                           this.troubledVFX.Stop(true);
                     }
              }
              // The slow-debuff effect follows the property every frame, starting or stopping only
              // when its state differs.
              if (this.GetSimPropertyValue(SimulationProperties.DebuffSpeedReducerEffect) > 0f)
              {
                     if (!this.debuffSpeedReducerVFX.isPlaying)
                     {
                           this.debuffSpeedReducerVFX.Play(true);
                     }
              }
              else if (this.debuffSpeedReducerVFX.isPlaying)
              {
                     this.debuffSpeedReducerVFX.Stop(true);
              }
       }

       private void Hide()
       {
              // Hide and Show return early when nothing changes, so Optimize and the bar and map
              // updates run only on a real transition.
              if (!this.IsDisplayed)
              {
                     return;
              }
              this.spriteAnim.Hide();
              this.HealthCpnt.HealthBar.HideBar();
              this.tacticalMapElementAnim.Stop(true);
              this.IsDisplayed = false;
              this.Optimize();
       }

       private void Show()
       {
              if (this.IsDisplayed)
              {
                     return;
              }
              this.spriteAnim.Show();
              this.HealthCpnt.HealthBar.UpdateBarDisplay();
              this.tacticalMapElementAnim.Play(true);
              this.IsDisplayed = true;
              this.Optimize();
       }

       /// <summary>
       /// Death listeners, including tamed mobs counting kills, run first. Then the mob leaves its
       /// room and ActiveMobs, the game phase is refreshed, and delayUpTimer -1 halts leveling.
       /// </summary>
       private void OnDeath(ulong attackerOwnerPlayerID)
       {
              if (this.OnMobDeath != null)
              {
                     this.OnMobDeath(this);
              }
              this.RoomElement.ParentRoom.OnMobExit(this, true);
              this.RoomElement.ParentRoom.OnRoomContentChanged -= new Room.RoomChangedEventHandler(this.OnCurrentRoomChanged);
              Mob.ActiveMobs.Remove(this);
              this.dungeon.UpdateGamePhase();
              this.delayUpTimer = -1f;
              this.spriteAnim.ResetAllTriggers();
              // The kamikaze animation plays for self-destructing untamed mobs: either the
              // SelfDestruct flag is set or the attacker's SelfDestructTimer is negative.
              if ((this.SelfDestruct || (this.AttackerCpnt != null && this.AttackerCpnt.SelfDestructTimer < 0f)) && this.Tamer == null)
              {
                     this.spriteAnim.Trigger(SpriteAnimationTrigger.OnKamikaze, true, true);
              }
              else
              {
                     this.spriteAnim.Trigger(SpriteAnimationTrigger.OnDeath, true, true);
              }
              string deathSFXPath = Databases.GetDatabase<MobClassConfig>(false).GetValue(this.classDescName).DeathSFXPath;
              if (!string.IsNullOrEmpty(deathSFXPath))
              {
                     this.audioEmitter.PlayEvent(deathSFXPath, new object[0]);
              }
              // Only the peer whose local player ID matches the killer's (a nonzero ID) rolls for
              // dust, so the loot spawns once. It spawns when a random value is at or below
              // DustLootProbability.
              if (attackerOwnerPlayerID > 0uL && attackerOwnerPlayerID == this.gameNetManager.GetLocalPlayerID() && RandomGenerator.Value() <= this.GetSimPropertyValue(SimulationProperties.DustLootProbability))
              {
                     this.dungeon.SpawnDustLoot(this.GetDustLootAmount(), this.RoomElement.ParentRoom, base.transform.position);
              }
              if (this.Config.SelfLight)
              {
                     this.RoomElement.ParentRoom.CleanLights.Remove(this.selfLight);
              }
              if (this.spawnMarker != null)
              {
                     this.spawnMarker.Hide();
              }
              if (this.troubledVFX != null)
              {
                     UnityEngine.Object.Destroy(this.troubledVFX.gameObject);
              }
              this.dungeon.Statistics.IncrementStat(DungeonStatistics.Stat_KilledMobs, 1f);
              this.achievementManager.IncrementStatistic(StatisticName.MOBS_KILLED, false);
              // As in Tame, a class with no matching "<PREFIX>KILLED" statistic only logs a
              // warning.
              StaticString achievementKey = this.basicMobConfigName + "KILLED";
              try
              {
                     StatisticName ach = achievementKey.ToEnum<StatisticName>();
                     this.achievementManager.IncrementStatistic(ach, false);
              }
              catch
              {
                     Diagnostics.LogWarning("Achievement '{0}' not set", new object[]
                     {
                         achievementKey
                     });
              }
       }

       /// <summary>
       /// Fired by the "OnDeathEnd" event that Init monitors, so the object stays until the death
       /// animation finishes.
       /// </summary>
       private void OnDeathEndAnimEvent()
       {
              UnityEngine.Object.Destroy(base.gameObject);
       }

       /// <summary>
       /// Only broadcasts Mob_DoLevelUp; the level is not changed here.
       /// </summary>
       private void LevelUp()
       {
              this.NetSyncElement.SendRPCToAll(UniqueIDRPC.Mob_DoLevelUp, new object[0]);
       }

       /// <summary>
       /// Attacks stay off until the level-up animation ends. The attack suffix and health bar
       /// height are refreshed for the new level.
       /// </summary>
       private void RPC_DoLevelUp()
       {
              this.ApplyLevelUp();
              if (this.attackerCpnt != null)
              {
                     this.attackerCpnt.CanAttack = false;
              }
              this.UpdateAnimNamePrefix();
              this.spriteAnim.Trigger(SpriteAnimationTrigger.OnLevelUp, true, false);
              if (this.HealthCpnt != null)
              {
                     this.HealthCpnt.HealthBar.UpdateHealthBarHeight();
              }
              if (this.debug)
              {
                     Diagnostics.Log(base.name + " > Leveled to " + this.Level, new object[0]);
              }
       }

       /// <summary>
       /// Swaps in the new level's clip set, then re-enables attacking through OnTransformEnded.
       /// </summary>
       private void OnLevelUpEndAnimEvent()
       {
              this.spriteAnim.OverrideClipsFromPath("SpriteAnimations/Mob/" + this.Config.Name.ToString().Replace("Mob_", string.Empty) + "/LVL" + this.Level, false);
              this.OnTransformEnded();
       }

       /// <summary>
       /// Classes that level get a suffix, so "Idle" at level 2 becomes "IdleLvl2". Classes with
       /// maxLevel 0 keep the name unchanged.
       /// </summary>
       private string GetLeveledAnimName(string animName)
       {
              if (this.maxLevel > 0)
              {
                     return animName + "Lvl" + this.Level;
              }
              return animName;
       }

       /// <summary>
       /// As with animation names, the attack suffix is set only for classes that level.
       /// </summary>
       private void UpdateAnimNamePrefix()
       {
              if (this.attackerCpnt != null && this.maxLevel > 0)
              {
                     this.attackerCpnt.AnimSuffix = "Lvl" + this.Level;
              }
       }

       /// <summary>
       /// Fetches the network manager if it is not cached, so its cached AI targets no longer
       /// reference this mob.
       /// </summary>
       private void OnDestroy()
       {
              if (this.gameNetManager == null)
              {
                     this.gameNetManager = SingletonManager.Get<GameNetworkManager>(true);
              }
              if (this.gameNetManager != null)
              {
                     this.gameNetManager.ClearCachedAITargets(this);
              }
       }

       /// <summary>
       /// Both properties are truncated to int. A nonzero minimum with a zero maximum gives exactly
       /// the minimum, for example 5 and 0 give 5. Otherwise the amount comes from RangeInt between
       /// the two.
       /// </summary>
       private float GetDustLootAmount()
       {
              int minDustLoot = (int)this.GetSimPropertyValue(SimulationProperties.DustLootAmountMin);
              int maxDustLoot = (int)this.GetSimPropertyValue(SimulationProperties.DustLootAmountMax);
              if (minDustLoot != 0 && maxDustLoot == 0)
              {
                     return (float)minDustLoot;
              }
              return (float)RandomGenerator.RangeInt(minDustLoot, maxDustLoot);
       }

       private static List<Mob> activeMobs = null;

       /// <summary>
       /// Index i holds "TamedMob_LVL" + i. Built once by RPC_ApplyTameLevelUp.
       /// </summary>
       private static SimulationDescriptor[] tamedMobLevelDescriptors;

       public bool SelfDestruct = false;

       [SerializeField]
       private bool debug = false;

       [SerializeField]
       private ParticleSystem debuffSpeedReducerVFX = null;

       private OffscreenMarker.OffscreenMarkerData spawnIconData = default(OffscreenMarker.OffscreenMarkerData);

       [SerializeField]
       private GameObject troubledVFXPfb = null;

       [SerializeField]
       private SpriteAnimationRuntime2 tacticalMapElementAnim = null;

       [SerializeField]
       private Renderer healthBarRendererBG = null;

       [SerializeField]
       private Renderer healthBarRenderer = null;

       [SerializeField]
       private Material healthBarHeroMaterialBG = null;

       [SerializeField]
       private Material healthBarHeroMaterial = null;

       [SerializeField]
       private Renderer selectorRenderer = null;

       private Vector3 targetLastKnownPos = Vector3.zero;

       private float nextAttackTime = 0f;

       private MobAI aiCpnt = null;

       private string classDescName = null;

       private AudioEmitter audioEmitter = null;

       private Dungeon dungeon = null;

       /// <summary>
       /// Taken from the class config in Init. A value of 0 means the class never levels and its
       /// animation names get no suffix.
       /// </summary>
       private int maxLevel = 0;

       /// <summary>
       /// Idle seconds accumulated toward the next level-up. Set to -1 on death, which stops Update
       /// from advancing it.
       /// </summary>
       private float delayUpTimer = 0f;

       private OffscreenMarker spawnMarker = null;

       private CleanLight selfLight = null;

       /// <summary>
       /// The AI config saved on entering the troubled state and restored on leaving it. It is only
       /// set on the owning peer.
       /// </summary>
       private string aiConfigNameBackup = null;

       /// <summary>
       /// The target type saved on entering the troubled state and restored on leaving it.
       /// </summary>
       private AITargetType attackTargetTypeBackup = AITargetType.All;

       private ParticleSystem troubledVFX;

       private SpriteRenderer spriteRnd;

       /// <summary>
       /// The last target whose death this tamed mob subscribed to.
       /// </summary>
       private AITarget previousTargetHit;

       private AchievementManagerDOTE achievementManager;

       /// <summary>
       /// The upper-case statistic prefix built in Init, such as "FOOS_".
       /// </summary>
       private StaticString basicMobConfigName;

       public delegate void MobDeathHandler(Mob mob);
}
