/*
 * Shared base for heroes and mobs that caches sibling components, tracks a level and shows status
 * effects driven by simulation properties. Init assigns network ownership. It also scans the sim
 * object's properties for skill-effect and attack-burn names and records a VFX/SFX pair for each
 * one from the skill or attack-type config database. Start schedules SimEffectUpdate on a
 * repeating timer. Each tick spawns a VFX child the first time a recorded property turns positive,
 * then shows or hides it with that property's value. ApplyLevelUp adds the next level's descriptor
 * while keeping the health ratio, then raises OnLevelUp.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class HeroMobCommon : SimMonoBehaviour {
	public delegate void LevelUpEventHandler();

    [SerializeField]
    protected SpriteAnimationRuntime2 spriteAnim;
    [SerializeField]
    protected SpriteAnimationRuntime2 levelUpSpriteAnim;
    [SerializeField]
    private float simEffectUpdateStartTime;
    [SerializeField]
    private float simEffectUpdateRepeatPeriod;

    public HeroMobCommon.LevelUpEventHandler OnLevelUp;

    protected Attacker attackerCpnt;
    protected GameNetworkManager gameNetManager;
    private GameObject _simEffectVFXPfb;
    private GameObject _simEffectVFXGO;
    private HeroMobCommon.SimEffect _simEffectVFX;

    /// <summary>
    /// Filled by Init; holds structs, so any change to an entry must be written back into the list.
    /// </summary>
    private List<HeroMobCommon.SimEffect> simEffects = new List<HeroMobCommon.SimEffect>();

    public RoomElement RoomElement { get; private set; }
    public UniqueIDNetSyncElement NetSyncElement { get; private set; }
    public Health HealthCpnt { get; private set; }
    public int Level { get; protected set; }
    public AudioEmitter AudioEmitter { get; private set; }
    public bool WasInExitRoomAtExitTime { get; set; }
    public SpriteAnimationRuntime2 SpriteAnim {
        get {
            return spriteAnim;
        }
    }

    /// <summary>
    /// The base version returns null; ApplyLevelUp calls it with Level + 1 to name the descriptor
    /// to add.
    /// </summary>
    public virtual string GetLevelDescriptorName(int level) {
        return null;
    }

    private void Start() {
        if (simEffectUpdateStartTime >= 0.0f && simEffectUpdateRepeatPeriod >= 0.0f) {
            // The method is invoked by its name string, so renaming SimEffectUpdate stops the
            // timer without a compile error.
            InvokeRepeating("SimEffectUpdate", simEffectUpdateStartTime, simEffectUpdateRepeatPeriod);
        }
    }

    /// <summary>
    /// Must run after Awake, since NetSyncElement is cached there. Each database is fetched lazily,
    /// only when the first matching property is seen.
    /// </summary>
    protected void Init(ulong ownerPlayerID) {
        NetSyncElement.SetOwner(ownerPlayerID);
        string effectPropName;
        IDatabase<SkillConfig> skillCfgDB = null;
        IDatabase<AttackTypeConfig> attackTypeCfgDB = null;
        foreach (SimulationProperty simulationProperty in GetSimObj().Properties) {
            effectPropName = (string)simulationProperty.Name;
            // A property needs both the prefix and the suffix to count as a skill effect; one that
            // matches here is never tested against the burn suffix.
            if (effectPropName.StartsWith((string)SimulationProperties.SkillEffectPrefix) && effectPropName.EndsWith((string)SimulationProperties.SkillEffectSuffix)) {
                if (skillCfgDB == null) {
                    skillCfgDB = Databases.GetDatabase<SkillConfig>();
                }
                // Only the suffix is removed, so the prefix stays in the lookup key: for a
                // property named prefix + "X" + suffix, the key is prefix + "X". Replace strips
                // every occurrence of the suffix, not only the trailing one.
                string skillName = effectPropName.ToString().Replace((string)SimulationProperties.SkillEffectSuffix, string.Empty);
                SkillConfig skillCfg = skillCfgDB.GetValue(skillName);
                // A missing config is logged and the property is skipped, so it never gets an
                // effect.
                if (skillCfg == null) {
                    Diagnostics.LogError("Unable to find {0} skill config while scanning for sim effect properties!", new object[] { skillName });
                }
                else {
                    simEffects.Add(new HeroMobCommon.SimEffect() {
                        SimPropertyName = effectPropName,
                        SFXPath = skillCfg.TargetSFXPath,
                        VFXPath = skillCfg.TargetVFXPath
                    });
                }
            }
            else if (effectPropName.EndsWith((string)SimulationProperties.AttackBurnSuffix)) {
                if (attackTypeCfgDB == null) {
                    attackTypeCfgDB = Databases.GetDatabase<AttackTypeConfig>();
                }
                // The key is the property name with every occurrence of the burn suffix removed.
                string attackType = effectPropName.ToString().Replace((string)SimulationProperties.AttackBurnSuffix, string.Empty);
                AttackTypeConfig attackTypeCfg = attackTypeCfgDB.GetValue(attackType);
                if (attackTypeCfg == null) {
                    Diagnostics.LogError("Unable to find {0} attack type config while scanning for sim effect properties!", new object[] { attackType });
                }
                else {
                    simEffects.Add(new HeroMobCommon.SimEffect() {
                        SimPropertyName = effectPropName,
                        SFXPath = attackTypeCfg.BurnSFXPath,
                        VFXPath = attackTypeCfg.BurnVFXPath
                    });
                }
            }
        }
    }

    /// <summary>
    /// Any of these components may be absent and stay null; NetSyncElement and HealthCpnt are later
    /// used without a null check.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        NetSyncElement = GetComponent<UniqueIDNetSyncElement>();
        RoomElement = GetComponent<RoomElement>();
        HealthCpnt = GetComponent<Health>();
        attackerCpnt = GetComponent<Attacker>();
        AudioEmitter = GetComponent<AudioEmitter>();
        gameNetManager = SingletonManager.Get<GameNetworkManager>();
    }

    /// <summary>
    /// A positive property value means the effect is on; zero or negative means off. The VFX object
    /// is created only once per entry and is reused afterwards.
    /// </summary>
    public void SimEffectUpdate() {
        if (simEffects != null) {
            for (int simEffectIdx = 0; simEffectIdx < simEffects.Count; simEffectIdx++) {
                float simEffectPropVal = GetSimPropertyValue(simEffects[simEffectIdx].SimPropertyName);
                if (simEffectPropVal > 0.0f) {
                    if (simEffects[simEffectIdx].VFXGameObj == null) {
                        // When there is no VFX path, VFXGameObj stays null, so this creation
                        // branch and its sound run again on every tick while the value stays
                        // positive.
                        if (simEffects[simEffectIdx].VFXPath != null) {
                            _simEffectVFXPfb = Resources.Load<GameObject>(simEffects[simEffectIdx].VFXPath);
                            _simEffectVFXGO = Instantiate(_simEffectVFXPfb, transform.position, Quaternion.identity) as GameObject;
                            _simEffectVFXGO.transform.parent = transform;
                            _simEffectVFXGO.name = (string)simEffects[simEffectIdx].SimPropertyName;
                            // SimEffect is a struct: copy it, set the object, then store the copy
                            // back, or the list entry would keep a null VFXGameObj.
                            _simEffectVFX = simEffects[simEffectIdx];
                            _simEffectVFX.VFXGameObj = _simEffectVFXGO;
                            simEffects[simEffectIdx] = _simEffectVFX;
                        }
                        if (!string.IsNullOrEmpty(simEffects[simEffectIdx].SFXPath)) {
                            if (AudioEmitter != null) {
                                AudioEmitter.PlayEvent(simEffects[simEffectIdx].SFXPath);
                            }
                            else {
                                Diagnostics.LogError("HeroMob is trying to play a sim effect SFX but has no audio emitter: " + base.name);
                            }
                        }
                    }
                    // This also re-shows an effect that an earlier tick hid.
                    if (simEffects[simEffectIdx].VFXGameObj != null) {
                        if (!simEffects[simEffectIdx].VFXGameObj.activeSelf) {
                            simEffects[simEffectIdx].VFXGameObj.SetActive(true);
                        }
                    }
                }
                else {
                    // Hiding keeps the object alive, so it can be shown again without reloading
                    // the prefab.
                    if (simEffects[simEffectIdx].VFXGameObj != null) {
                        if (simEffects[simEffectIdx].VFXGameObj.activeSelf) {
                            simEffects[simEffectIdx].VFXGameObj.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The ratio is read before the descriptor is added, because the descriptor may change max
    /// health. For example, at 50/100 the ratio is 0.5; if max becomes 150, the owner restores
    /// health to 75. Level is incremented last, so the descriptor name is built from the next
    /// level.
    /// </summary>
    protected void ApplyLevelUp() {
        float healthRatio = HealthCpnt.GetHealthRatio();
        SimulationDescriptor levelUpDescriptor = SimMonoBehaviour.GetDBDescriptorByName(new StaticString(GetLevelDescriptorName(Level + 1)));
        if (levelUpDescriptor != null) {
            AddSimDescriptor(levelUpDescriptor, true);
        }
        // Only the owning client writes health back.
        if (NetSyncElement.IsOwnedByLocalPlayer()) {
            HealthCpnt.SetHealthRatio(healthRatio);
        }
        Level++;
        if (OnLevelUp != null) {
            OnLevelUp();
        }
    }

    /// <summary>
    /// Value type stored in simEffects; see the write-back in SimEffectUpdate.
    /// </summary>
    private struct SimEffect {
        public StaticString SimPropertyName;
        public string VFXPath;
        public GameObject VFXGameObj;
        public string SFXPath;
    }
}
