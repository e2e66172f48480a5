/*
 * Tracks one entity's health in a networked game and drives its hit feedback. Damage arrives
 * through Hit, which broadcasts a DoHit RPC to every peer: every peer plays the hit effects, but
 * only the owning peer turns the damage into a health change through AddHealth. When health would
 * reach zero, Death either lets a hero respawn or broadcasts DoTriggerDeath. Three repeating
 * timers set up in Start handle regeneration, damage over time and pushing the owner's value to
 * other peers. Awake caches sibling components, and InitHealth must run afterwards to set the
 * crystal flag and fill health. While the crystal flag is set, the value is read from and written
 * to the dungeon instead of the local field.
 */
using Cyrotor;
using UnityEngine;

public class Health : MonoBehaviour {
    /// <summary>
    /// Regeneration per second that replaces the HealthRegen property whenever ShouldInstantRegen
    /// returns true. It is per second because HealthRegenUpdate multiplies it by the time elapsed.
    /// </summary>
    [SerializeField]
    private float instantHealSpeed;
    [SerializeField]
    private Renderer[] hitRenderers;
    [SerializeField]
    private Material hitMaterial;
    [SerializeField]
    private float hitDisplayDuration;
    [SerializeField]
    private float hitPosOffset = 3f;
    [SerializeField]
    private float hitPosOffsetDuration = 0.05f;
    [SerializeField]
    private float healthRegenUpdateStartTime;
    [SerializeField]
    private float healthRegenUpdateRepeatPeriod;
    [SerializeField]
    private float healthDOTUpdateStartTime;
    [SerializeField]
    private float healthDOTUpdateRepeatPeriod;
    [SerializeField]
    private float healthSyncUpdateStartTime;
    [SerializeField]
    private float healthSyncUpdateRepeatPeriod;

    public delegate void HealthChangedEventHandler();
    public event HealthChangedEventHandler OnHealthChanged;

    public delegate void HitHandler(AttackInfo hit);
    public event HitHandler OnHit;

    public delegate void DeathHandler(ulong attackerOwnerPlayerID);
    public event DeathHandler OnDeath;

    public delegate void HealStartHandler();
    public event HealStartHandler OnHealStart;

    public delegate void DangerHandler();
    public event DangerHandler OnDanger;

    // Permanent malus on the max health value
    public float PermanantHealthMalus { get; set; }

    /// <summary>
    /// Read by ShouldInstantRegen to choose which instant-regen rule applies during Obscurity.
    /// </summary>
    public bool EligibleToInstaRegen { get; set; }

    public UniqueID UniqueID { get; private set; }
    public SimMonoBehaviour SimMB { get { return this.simMB; } }

    public HealthBarDisplayer HealthBar { get { return this.healthBar; } }

    public Renderer[] HitRenderers { get { return this.hitRenderers; } set { this.hitRenderers = value; } }

    private SimMonoBehaviour simMB;

    protected HealthBarDisplayer healthBar;

    protected UniqueIDNetSyncElement netSyncElement;

    protected Dungeon dungeon;
    protected RoomElement roomElement;

    /// <summary>
    /// Set only by InitHealth. While it is true, GetHealth, AddHealth and the other health methods
    /// use the dungeon's crystal health, and healthValue is ignored.
    /// </summary>
    private bool isCrystal;
    private bool isDoor;
    private bool previousHealthRegen;

    private float healthValue;
    private Hero hero;
    private Module module;

    // Hit display animation
    private bool displayHit;
    /// <summary>
    /// Which phase of the shake LateUpdate applies at its next toggle time: true means pushed away
    /// from the attacker, false means the original position.
    /// </summary>
    private bool displayHitPositionOffset;
    private Vector3 hitAttackerPosition;
    private float hitDisplayEndTime;
    private float hitPositionOffsetToggleTime;
    /// <summary>
    /// Filled lazily by the first DisplayHit call. StopHitDisplay restores renderers from these
    /// arrays.
    /// </summary>
    private Material[] hitRenderersOriginalMaterials;
    private Vector3[] hitRenderersOriginalLocalPositions;

    private bool isMultiplayerSession;
    /// <summary>
    /// Snapshot taken at the end of each HealthSyncUpdate, used to detect value changes and the
    /// entry into Obscurity.
    /// </summary>
    private float previousHealthValue;
    private GamePhase previousDungeonGamePhase;
    /// <summary>
    /// Starts at zero and advances only on ticks that pass every guard. A tick after a skipped
    /// period therefore covers the whole gap since the last counted tick.
    /// </summary>
    private float lastHealthRegenUpdateTime;
    private float lastHealthDOTUpdateTime;

    /// <summary>
    /// Makes IsAlive report true whatever the value is. It also makes AddHealth drop negative
    /// amounts unless ignoreInvincibility is set.
    /// </summary>
    public bool IsInvincible;

    void Start() {
        this.isMultiplayerSession = SingletonManager.Get<GameNetworkManager>(true).IsMultiplayerSession();

        // InvokeRepeating finds the method by its string name, so renaming HealthRegenUpdate,
        // HealthDOTUpdate or HealthSyncUpdate silently stops these timers.
        if (this.healthRegenUpdateStartTime >= 0f && this.healthRegenUpdateRepeatPeriod >= 0f) {
            this.InvokeRepeating("HealthRegenUpdate", this.healthRegenUpdateStartTime, this.healthRegenUpdateRepeatPeriod);
        }
        if (this.healthDOTUpdateStartTime >= 0f && this.healthDOTUpdateRepeatPeriod >= 0f) {
            this.InvokeRepeating("HealthDOTUpdate", this.healthDOTUpdateStartTime, this.healthDOTUpdateRepeatPeriod);
        }
        if (this.healthSyncUpdateStartTime >= 0f && this.healthSyncUpdateRepeatPeriod >= 0f) {
            this.InvokeRepeating("HealthSyncUpdate", this.healthSyncUpdateStartTime, this.healthSyncUpdateRepeatPeriod);
        }
    }

    public float GetHealth() {
        if (this.isCrystal) {
            return this.dungeon.GetCrystalHealth();
        }
        return this.healthValue;
    }

    /// <summary>
    /// Fires OnHealthChanged only if clamping actually moved the value. For example, if the malus
    /// lowers max health from 100 to 80, a value of 90 becomes 80 and the event fires. The health
    /// bar is not refreshed here.
    /// </summary>
    public void ClampHealth() {
        if (!this.isCrystal) {
            float previousHealthValue = this.healthValue;
            this.healthValue = Mathf.Clamp(this.healthValue, 0f, this.GetMaxHealth());
            if (Mathf.Abs(previousHealthValue - this.healthValue) > float.Epsilon && this.OnHealthChanged != null) {
                this.OnHealthChanged();
            }
        }
    }

    /// <summary>
    /// Converts the target into a delta from healthValue and always checks ownership. For example,
    /// a value of 40 with SetHealth(70) becomes AddHealth(30). A target of zero or less goes
    /// through Death rather than being stored.
    /// </summary>
    public void SetHealth(float health, bool ignoreInvincibility = false, bool ignoreAlive = false) {
        this.AddHealth(health - this.healthValue, 0UL, true, ignoreInvincibility, ignoreAlive);
    }

    /// <summary>
    /// Broadcasts DoTriggerDeath to every peer, including this one, so death is applied on all
    /// sides.
    /// </summary>
    public void TriggerDeath(ulong attackerOwnerPlayerID = 0UL) {
        this.netSyncElement.SendRPCToAll(this.GetType(), "DoTriggerDeath", new object[] { attackerOwnerPlayerID });
    }

    /// <summary>
    /// Writes zero directly, without going through AddHealth. It also ends any running hit effect
    /// so renderers get their original materials and positions back before OnDeath listeners run.
    /// </summary>
    private void RPC_DoTriggerDeath(ulong attackerOwnerPlayerID) {
        this.healthValue = 0f;
        if (this.healthBar != null) {
            this.healthBar.UpdateBarDisplay();
        }
        if (this.displayHit) {
            this.StopHitDisplay();
        }
        if (this.OnDeath != null) {
            this.OnDeath(attackerOwnerPlayerID);
        }
    }

    /// <summary>
    /// The guards run in this order: a zero amount returns before any ownership check, only the
    /// owner may change health, invincibility blocks only negative amounts, and a dead target is
    /// refused unless ignoreAlive is set. A result of zero or less is never stored here: Death
    /// decides what happens, and the local value stays unchanged until the death RPC sets it.
    /// </summary>
    public void AddHealth(float amount, ulong attackerOwnerPlayerID = 0UL, bool checkOwnership = true, bool ignoreInvincibility = false, bool ignoreAlive = false) {
        if (amount == 0f) {
            return;
        }
        if (checkOwnership && !this.netSyncElement.IsOwnedByLocalPlayer()) {
            Diagnostics.LogError(this.name + " > Health.AddHealth should only be called on owner side!");
            return;
        }
        if (!ignoreInvincibility && this.IsInvincible && amount < 0f) {
            return;
        }
        if (!ignoreAlive && !this.IsAlive()) {
            Diagnostics.LogError(this.name + " > Health.AddHealth: already dead!");
            return;
        }

        if (this.isCrystal) {
            this.dungeon.AddCrystalHealth(amount);
        } else {
            // The ratio is taken before the change so that crossing the wounded threshold can be
            // detected. With a threshold of 0.3 and a max of 100, going from 35 to 25 health
            // triggers the dialog. A later drop from 25 to 15 does not, because the ratio was
            // already below the threshold.
            float ratio = this.GetHealthRatio();

            float healthValue = this.healthValue + amount;
            if (healthValue <= 0f) {
                this.Death(attackerOwnerPlayerID);
            } else {
                this.DoSetHealthValue(healthValue);
                if (this.hero != null) {
                    float healthRatioTriggerValue = GameConfig.GetGameConfig().WoundedDialogTriggerHealthRatio;
                    if (ratio > healthRatioTriggerValue && this.GetHealthRatio() <= healthRatioTriggerValue) {
                        this.dungeon.CheckSituationDialog(SituationDialogType.Wounded, this.hero);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Receiver for the SetHealthValue RPCs sent by HealthSyncUpdate.
    /// </summary>
    protected void RPC_SetHealthValue(float healthValue) {
        this.DoSetHealthValue(healthValue);
    }

    /// <summary>
    /// Caps the value at max health but not at zero. It always fires OnHealthChanged and refreshes
    /// the bar, even when the value did not change.
    /// </summary>
    protected void DoSetHealthValue(float healthValue) {
        this.healthValue = healthValue;
        float maxHealth = this.GetMaxHealth();
        if (this.healthValue > maxHealth) {
            this.healthValue = maxHealth;
        }
        if (this.OnHealthChanged != null) {
            this.OnHealthChanged();
        }
        if (this.healthBar != null) {
            this.healthBar.UpdateBarDisplay();
        }
    }

    /// <summary>
    /// A crystal reports its current health as its max, doors use a fixed 100, and anything else
    /// uses the MaxHealth property minus the permanent malus.
    /// </summary>
    public virtual float GetMaxHealth() {
        if (this.isCrystal) {
            return this.GetHealth();
        }
        if (this.isDoor) {
            return 100f;
        }
        Diagnostics.Assert(this.simMB != null);
        return this.simMB.GetSimPropertyValue(SimulationProperties.MaxHealth) - this.PermanantHealthMalus;
    }

    /// <summary>
    /// Must run after Awake, because isCrystal is false until this call sets it. A non-crystal is
    /// filled to full max health.
    /// </summary>
    public void InitHealth(bool eligibleToInstaRegen = false) {
        MajorModule component = base.GetComponent<MajorModule>();
        this.isCrystal = (component != null && component.IsCrystal);
        this.EligibleToInstaRegen = eligibleToInstaRegen;
        if (!this.isCrystal) {
            this.healthValue = this.GetMaxHealth();
        }
        if (this.healthBar != null) {
            this.healthBar.UpdateHealthBarHeight();
        }
    }

    /// <summary>
    /// Packs the attack into RPC arguments, converting the position to Int2Position. RPC_DoHit
    /// rebuilds an AttackInfo from these values on every peer.
    /// </summary>
    public void Hit(AttackInfo hit) {
        this.netSyncElement.SendRPCToAll(this.GetType(), "DoHit", new object[] { hit.Damages, hit.AttackerCategory, hit.AttackerID, (Int2Position)hit.AttackerPos, hit.DisplayHit });
    }

    protected void RPC_DoHit(float damages, StaticString attackerCategory, int attackerID, Int2Position attackerPos, bool displayHit) {
        AttackInfo attackInfo = new AttackInfo {
            Damages = damages,
            AttackerCategory = attackerCategory,
            AttackerID = attackerID,
            AttackerPos = (Vector3)attackerPos,
            DisplayHit = displayHit
        };

        // A target that is already dead ignores the hit entirely, with no events and no effects.
        if (!this.IsAlive()) {
            return;
        }
        if (this.OnHit != null) {
            this.OnHit(attackInfo);
        }
        if (this.OnDanger != null) {
            this.OnDanger();
        }
        if (attackInfo.DisplayHit) {
            this.DisplayHit((Vector3)attackerPos);
        }

        if (this.isCrystal) {
            this.dungeon.EnqueueAlertNotification(AgeLocalizer.Instance.LocalizeString("%Notification_CrystalAttacked"), null, false, new NotificationClickHandler(this.dungeon.OnCrystalAttackedNotificationClick));
            SingletonManager.Get<DustBarPanel>(true).PlayCrystalAttackAlert();
        }

        // Events and visuals above run on every peer, but only the owner computes and applies the
        // damage.
        if (this.netSyncElement.IsOwnedByLocalPlayer()) {
            float damageValue = 0f;
            Attacker attacker = null;
            // A door ignores the incoming damage value and takes the attacker's AttackPowerOnDoors
            // instead.
            if (this.isDoor) {
                attacker = UniqueIDManager.Get(attackInfo.AttackerCategory, attackInfo.AttackerID).GetComponent<Attacker>();
                if (attacker != null) {
                    damageValue = attacker.SimMB.GetSimPropertyValue(SimulationProperties.AttackPowerOnDoors);
                }
            } else {
                // The damage is scaled by 100 / (Defense + 100). For example, 20 damage against
                // Defense 100 applies 10, and Defense 0 applies the full amount.
                damageValue = attackInfo.Damages * (1f - this.simMB.GetSimPropertyValue(SimulationProperties.Defense) / (this.simMB.GetSimPropertyValue(SimulationProperties.Defense) + 100f));
            }

            if (damageValue > 0f) {
                // The attacker is looked up only when the hit names a category and a positive ID.
                // Hits without one, such as damage over time, are credited to player 0.
                if (attacker == null && !string.IsNullOrEmpty((string)attackInfo.AttackerCategory) && attackInfo.AttackerID > 0) {
                    attacker = UniqueIDManager.Get(attackInfo.AttackerCategory, attackInfo.AttackerID).GetComponent<Attacker>();
                }
                this.AddHealth(-damageValue, (attacker != null) ? attacker.NetSyncElement.OwnerPlayerID : 0UL);
                // Credits the kill to the attacker if the target is no longer alive after the
                // damage is applied.
                if (!this.IsAlive() && attacker != null) {
                    attacker.RegisterTargetKill(this);
                }
            }
        }
    }

    public bool IsAlive() {
        return this.IsInvincible || this.GetHealth() > 0f;
    }

    /// <summary>
    /// Uses exact float equality, so any tiny shortfall below max counts as not full. A crystal
    /// always reports full.
    /// </summary>
    public bool IsFullLive() {
        if (this.isCrystal) {
            return true;
        }
        return this.GetHealth() == this.GetMaxHealth();
    }

    /// <summary>
    /// A crystal always reports a ratio of 1, so AddHealth never sees it cross the wounded
    /// threshold.
    /// </summary>
    public float GetHealthRatio() {
        if (this.isCrystal) {
            return 1f;
        }
        return this.GetHealth() / this.GetMaxHealth();
    }

    /// <summary>
    /// For example, with a max of 200 and current health of 40, SetHealthRatio(0.5) gives a target
    /// of 100 and calls AddHealth(60).
    /// </summary>
    public void SetHealthRatio(float ratio, bool checkOwnership = true, bool ignoreInvincibility = false, bool ignoreAlive = false) {
        float target = ratio * this.GetMaxHealth();
        this.AddHealth(target - this.GetHealth(), 0UL, checkOwnership, ignoreInvincibility, ignoreAlive);
    }

    /// <summary>
    /// Clears invincibility first; otherwise AddHealth would drop the negative amount. The delta
    /// brings the value to exactly zero, which routes through Death.
    /// </summary>
    public void Kill(bool checkOwnership = true) {
        this.IsInvincible = false;
        this.AddHealth(-this.GetHealth(), 0UL, checkOwnership, false, false);
    }

    /// <summary>
    /// Any of these components may be missing. The code checks hero, module and healthBar for null
    /// before use, but simMB is only checked in some paths.
    /// </summary>
    protected virtual void Awake() {
        this.simMB = base.GetComponent<SimMonoBehaviour>();
        this.dungeon = SingletonManager.Get<Dungeon>(true);
        this.hero = base.GetComponent<Hero>();
        this.module = base.GetComponent<Module>();
        this.healthBar = base.GetComponent<HealthBarDisplayer>();
        this.UniqueID = base.GetComponent<UniqueID>();
        this.netSyncElement = base.GetComponent<UniqueIDNetSyncElement>();
        this.isDoor = (base.GetComponent<Door>() != null);
        this.roomElement = base.GetComponent<RoomElement>();
        this.PermanantHealthMalus = 0f;
    }

    /// <summary>
    /// A hero whose RespawnStart returns true skips the death broadcast, so OnDeath does not fire
    /// for that hero.
    /// </summary>
    protected virtual void Death(ulong attackerOwnerPlayerID = 0UL) {
        if (this.hero == null || !this.hero.RespawnStart()) {
            this.TriggerDeath(attackerOwnerPlayerID);
        }
    }

    /// <summary>
    /// Regeneration is a per-second rate multiplied by the time since the last counted tick. For
    /// example, a rate of 2 with a 0.5 second period adds 1 per tick.
    /// </summary>
    public void HealthRegenUpdate() {
        float now = Time.time;
        float duration = now - this.lastHealthRegenUpdateTime;
        if (!this.IsAlive()) {
            return;
        }
        if (this.isCrystal) {
            return;
        }
        if (!(this.simMB != null)) {
            return;
        }
        if (!this.netSyncElement.IsOwnedByLocalPlayer()) {
            return;
        }
        if (!this.IsAlive()) {
            return;
        }
        float healthRegen = this.simMB.GetSimPropertyValue(SimulationProperties.HealthRegen);
        // Instant regeneration replaces the simulation rate, and the game-phase-independent rate
        // is added on top in either case.
        if (this.ShouldInstantRegen(healthRegen)) {
            healthRegen = this.instantHealSpeed;
        }
        healthRegen += this.simMB.GetSimPropertyValue(SimulationProperties.HealthRegenGamePhaseIndependent);
        if (healthRegen > 0f && !this.IsFullLive()) {
            this.AddHealth(healthRegen * duration, 0UL);
            // OnHealStart fires only on the tick where regeneration resumes, not on every healing
            // tick.
            if (!this.previousHealthRegen && this.OnHealStart != null) {
                this.OnHealStart();
            }
            this.previousHealthRegen = true;
        } else {
            this.previousHealthRegen = false;
        }
        this.lastHealthRegenUpdateTime = now;
    }

    /// <summary>
    /// Damage over time is the sum of the DamageOverTime and Poison rates multiplied by the elapsed
    /// time.
    /// </summary>
    public void HealthDOTUpdate() {
        float now = Time.time;
        float duration = now - this.lastHealthDOTUpdateTime;
        if (!this.IsAlive()) {
            return;
        }
        if (this.isCrystal) {
            return;
        }
        if (!(this.simMB != null)) {
            return;
        }
        if (!this.netSyncElement.IsOwnedByLocalPlayer()) {
            return;
        }
        // The first counted tick only records a timestamp, so no damage is charged for the time
        // before it. After that, damage goes through Hit, so Defense reduces it and the RPC
        // reaches all peers.
        if (this.lastHealthDOTUpdateTime > 0f) {
            float damageRate = this.simMB.GetSimPropertyValue(SimulationProperties.DamageOverTime) + this.simMB.GetSimPropertyValue(SimulationProperties.Poison);
            if (damageRate > 0f) {
                this.Hit(new AttackInfo {
                    Damages = damageRate * duration,
                    AttackerPos = base.transform.position + Vector3.forward
                });
            }
        }
        this.lastHealthDOTUpdateTime = now;
    }

    /// <summary>
    /// Runs only on the owner in a multiplayer session. The value is rounded to two decimals before
    /// sending.
    /// </summary>
    public void HealthSyncUpdate() {
        if (!this.isMultiplayerSession) {
            return;
        }
        if (!this.netSyncElement.IsOwnedByLocalPlayer()) {
            return;
        }
        if (this.healthValue != this.previousHealthValue) {
            // The value is sent reliably during Obscurity, at full health, or while the module is
            // building, and unreliably otherwise.
            if (this.dungeon.CurrentGamePhase == GamePhase.Obscurity || this.IsFullLive() || (this.module != null && this.module.IsBuilding)) {
                this.netSyncElement.SendRPCToOthers(this.GetType(), "SetHealthValue", new object[] { this.healthValue.RoundWithDecimals(2) });
            } else {
                this.netSyncElement.SendUnreliableRPCToOthers(this.GetType(), "SetHealthValue", new object[] { this.healthValue.RoundWithDecimals(2) });
            }
        }
        // On the tick that enters Obscurity, the value is sent reliably even if it did not change,
        // so it may go out twice on that tick.
        if (this.dungeon.CurrentGamePhase == GamePhase.Obscurity && this.previousDungeonGamePhase != GamePhase.Obscurity) {
            this.netSyncElement.SendRPCToOthers(this.GetType(), "SetHealthValue", new object[] { this.healthValue.RoundWithDecimals(2) });
        }
        this.previousHealthValue = this.healthValue;
        this.previousDungeonGamePhase = this.dungeon.CurrentGamePhase;
    }

    /// <summary>
    /// This applies only during Obscurity. A target that is not eligible needs a positive
    /// regeneration rate, while an eligible one needs the ship config not to forbid strategy
    /// regeneration.
    /// </summary>
    protected virtual bool ShouldInstantRegen(float healthRegen) {
        return this.dungeon.CurrentGamePhase == GamePhase.Obscurity && ((!this.EligibleToInstaRegen && healthRegen > 0f) || (this.EligibleToInstaRegen && !this.dungeon.ShipConfig.ForbidStrategyHealthRegen));
    }

    /// <summary>
    /// Each renderer is reset to its original local position before the push is applied, so
    /// repeated hits do not add up their offsets.
    /// </summary>
    private void DisplayHit(Vector3 attackerPos) {
        if (this.hitRenderers == null || this.hitRenderers.Length < 1) {
            return;
        }
        if (this.hitRenderersOriginalMaterials == null || this.hitRenderersOriginalLocalPositions == null) {
            this.hitRenderersOriginalMaterials = new Material[this.hitRenderers.Length];
            this.hitRenderersOriginalLocalPositions = new Vector3[this.hitRenderers.Length];
            for (int i = 0; i < this.hitRenderers.Length; i++) {
                this.hitRenderersOriginalMaterials[i] = this.hitRenderers[i].sharedMaterial;
                this.hitRenderersOriginalLocalPositions[i] = this.hitRenderers[i].transform.localPosition;
            }
        }
        this.displayHit = true;
        this.hitDisplayEndTime = Time.time + this.hitDisplayDuration;
        this.hitAttackerPosition = attackerPos;
        for (int j = 0; j < this.hitRenderers.Length; j++) {
            this.hitRenderers[j].transform.localPosition = this.hitRenderersOriginalLocalPositions[j];
            this.hitRenderers[j].transform.position += this.hitPosOffset * (this.hitRenderers[j].transform.position - this.hitAttackerPosition).normalized;
        }
        this.displayHitPositionOffset = false;
        this.hitPositionOffsetToggleTime = Time.time + this.hitPosOffsetDuration;
    }

    /// <summary>
    /// Logs an error and does nothing if no hit is being displayed.
    /// </summary>
    private void StopHitDisplay() {
        if (!this.displayHit) {
            Diagnostics.LogError("{0} > Health.StopHitDisplay: not currently displaying hit", new object[] { base.name });
            return;
        }
        for (int i = 0; i < this.hitRenderers.Length; i++) {
            this.hitRenderers[i].material = this.hitRenderersOriginalMaterials[i];
            this.hitRenderers[i].transform.localPosition = this.hitRenderersOriginalLocalPositions[i];
        }
        for (int j = 0; j < this.hitRenderers.Length; j++) {
            this.hitRenderers[j].transform.localPosition = this.hitRenderersOriginalLocalPositions[j];
        }
        this.displayHit = false;
    }

    /// <summary>
    /// While the display lasts, hitMaterial is reapplied every frame. At each toggle time, the
    /// renderers switch between their original and pushed positions. For example, with a 0.05
    /// interval and a hit at t=1, they are pushed immediately, restored at 1.05 and pushed again at
    /// 1.10. The toggle time advances by fixed steps from the hit time, not from the current frame.
    /// </summary>
    private void LateUpdate() {
        if (this.displayHit) {
            if (Time.time <= this.hitDisplayEndTime) {
                for (int i = 0; i < this.hitRenderers.Length; i++) {
                    this.hitRenderers[i].material = this.hitMaterial;
                }
                if (Time.time >= this.hitPositionOffsetToggleTime) {
                    for (int j = 0; j < this.hitRenderers.Length; j++) {
                        this.hitRenderers[j].transform.localPosition = this.hitRenderersOriginalLocalPositions[j];
                        if (this.displayHitPositionOffset) {
                            this.hitRenderers[j].transform.localPosition = this.hitRenderersOriginalLocalPositions[j];
                            this.hitRenderers[j].transform.position += this.hitPosOffset * (this.hitRenderers[j].transform.position - this.hitAttackerPosition).normalized;
                        }
                    }
                    this.displayHitPositionOffset = !this.displayHitPositionOffset;
                    this.hitPositionOffsetToggleTime += this.hitPosOffsetDuration;
                }
            } else {
                this.StopHitDisplay();
            }
        }
    }
}
