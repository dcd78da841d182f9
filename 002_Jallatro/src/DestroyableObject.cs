using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Jallatro;
using Jallatro.Utils;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;

/**
 * This class can be attached to any prefab to extend its behavior to have a
 * health level. This includes Unit, Bonus and Powerup prefabs.
 */
public class DestroyableObject : GameBehaviour, IPFXControl {
    public delegate void DestroyableAttacked();
    public delegate void DestroyableHealed();

    private const float DESTROYED_PFX_REMOVAL_TIME = 6.0f;

	public DestroyableAttacked DestroyableAttackedCallback;
	public DestroyableAttacked DestroyableHealedCallback;
	public GameObject destroyedPfxObject;
	public float TweenDownOnDeath;
	public int minHealth = 0; // to cap damage at a minimum. so a level 30 can't die to a level 1
	public float healthBarVerticalOffset;

	// Hide the health bar until the destroyable is damaged
	private bool m_hideHealthBarUntilDamaged = true;

    private float m_timeOfDestroyed = -1;
	private bool m_destroyOnDeath = true;
	private bool m_isTargetable = true;
	private bool m_showHealthBar = true;

	private AttachableHealthBar m_attachedHealthBar;
    private UnitStats m_unitStats;
    private bool m_started = false;
	private bool m_aggroed = false;
    private bool m_isInvulnerable = false;
	public float DelayBeforeDeathTween = 6f;
	private HealthBarBehaviour m_healthBar;
	private Renderer m_renderer;	// We need a renderer in order to check if we are visible

	void Start () {
		Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers) {
			if (r.enabled) {
				m_renderer = r;
				break;
			}
		}

		// We don't want to register for these callbacks on every unit (since they are only for potions)
		if (this.gameObject.layer == 16 && !this.destroyed) {
			Messenger.AddListener("HEALTH_POTION_COLLECTED", OnCollectHealthPotion);
			Messenger.AddListener("CRITICAL_POTION_COLLECTED", OnCollectCriticalPotion);
			Messenger.AddListener("SPELL_POTION_COLLECTED", OnCollectSpellPotion);
			Messenger.AddListener("ARMOR_UP_POTION_COLLECTED", OnCollectArmorUpPotion);
			Messenger.AddListener("ATTACK_DAMAGE_UP_POTION_COLLECTED", OnCollectAttackDamageUpPotion);
		}

		unitStats.UnitStatsChangedCallback += OnStatsChange;

		//Default to be forcing hidden until AssaultSceneController can verify
		bool isAssaultScene = GameHelper.GetGameManagerComponent<AssaultSceneController>() != null;
		if(!isAssaultScene){
			this.showHealthBar = false;
		}

		RefreshHealthBar();
		this.m_started = true;
	}

	/* Normally we don't need this callback being called, but in some cases (i.e. PlotEditUIController that may
     * stop the game when UI is hidden) we want to remove the callback on this object.
     */
	void OnDestroy() {
		if(this.m_unitStats){
			this.m_unitStats.UnitStatsChangedCallback -= OnStatsChange;
		}
	}

	/*
	 * Properties
	 */
	public bool destroyOnDeath {
		get {
			return this.m_destroyOnDeath;
		}
		set {
			this.m_destroyOnDeath = value;
		}
	}

	public bool isInvulnerable {
		get {
			return this.m_isInvulnerable;
		}
		set {
			this.m_isInvulnerable = value;
		}
	}

	public bool isTargetable {
		get {
			return this.m_isTargetable;
		}
		set {
			this.m_isTargetable = value;
		}
	}

	public bool showHealthBar {
		get {
			return this.m_showHealthBar;
		}
		set {
			this.m_showHealthBar = value;
		}
	}

	public bool hideHealthBarUntilDamaged {
		get {
			return this.m_hideHealthBarUntilDamaged;
		}
		set {
			this.m_hideHealthBarUntilDamaged = value;
		}
	}

	public UnitStats unitStats {
		get {
			if (this.m_unitStats == null && this.gameObject != null) {
				this.m_unitStats = this.gameObject.GetComponent<UnitStats>();
				if (this.m_unitStats == null) {
					Debug.LogWarning(this + " was instantiated without a UnitStats. All destroyable objects need a UnitStats, so we'll add one but you should fix this in the prefab by adding a UnitStats component.");
				}
			}
			return this.m_unitStats;
		}
	}

	public void ShowMessage(string message, Color color, float ttl = 1, bool superSize = false) {
		if (!this.gameObject.activeInHierarchy) {
			return;
		}

		float height = 0;
		Collider col = GetComponent<Collider>();
		if (col != null) {
			height = col.bounds.size.y;
		}

		float distance = superSize ? 3f : 1.5f;           // how far the text moves during its life
		float size = superSize ? 2f : 1f;                 // Size of the letters

		WorldTextEntry message_entry = new WorldTextEntry(new Vector3(0, height / 2, 0), size, ttl, distance);
		message_entry.follow = true;
		message_entry.message = message;
		message_entry.color = color;
		message_entry.target = this.gameObject;
		WorldTextManager.instance.AddMessage(message_entry);
	}

	private float CalculateDamageReduction(DamageInfo info) {
		// We use a modified formula than the traditional 0.06 * armor / (1 + 0.06 * armor) that the original
		// game uses. We want the late game damage to deplete a bit faster than the original formula, so our
		// startingArmorValue increases based on the attacker's level and its Armor Penetration
		int attackerLevel = 1; // default to level 1
		float attackerArmorPenetration = 0f;
        
		UnitStats attacker = info.GetAttackerStatsComponent();
		if (attacker != null) {
			ExperientialItemModel model = attacker.model as ExperientialItemModel;
			if (model != null) {
				attackerLevel = model.level;
			}
			attackerArmorPenetration = attacker.ArmorPenetration;
		}
		float armor = unitStats.Armor;
		// Armor Pen reduces the target's Armor that is used in the Damage Reduction calculations
		if (attackerArmorPenetration > 0) {
			armor *= (1f-attackerArmorPenetration);
		}

		float startingArmorValue = 150f; // the amount of armor that leads to 50% damage reduction at level 1
		float attackerLevelMultiplier = 50f; // how much to scale the magic number as the attacker's level goes up
		float maxDR = 0.75f; // the max damage reduction

		float value = armor / (armor + startingArmorValue + (attackerLevelMultiplier * attackerLevel));
		return Mathf.Clamp(value, 0, maxDR);
	}

	private bool CheckEvade() {
		float chance = Random.value;
		return chance < this.unitStats.Evade;
	}

	private bool CheckDodge() {
		// We don't want manual control of dodging on the defenders
		if (SwapHero.instance && SwapHero.instance.currentHero == this.gameObject && !SwapHero.instance.isAutoPilotEnabled) {
			return false;
		}
		float chance = Random.value;
		return chance < this.unitStats.Dodge;
	}

	private DamageResult ApplyDamage(DamageInfo info) {
		DamageResult result = new DamageResult(this.gameObject);

		// see if the entity has any defensive boosts
		float dmg = info.rawDamage;

		// check for equipment schools
		if (SchoolUtil.AreSchoolsEnabled() && this.unitStats != null) {
			string[] itemSchools = null;
			if(this.unitStats.model != null){
				itemSchools = Jallatro.Utils.ItemUtil.GetItemSchools(this.unitStats.model.name);
			}
			string[] attackerSchools = info.GetAttackerSchools();
			if (itemSchools != null && attackerSchools != null && itemSchools.Length > 0 && attackerSchools.Length > 0) {
				// attacker's school affinity

				// If we don't have affinity for this school, we will apply a debuff
				// Debuff is configured in-game in Resources/Data/school_data. Each school
				// will have a debuff_multiplier which is the multiplier applied to the school.
				float baseAffinityMultiplier = 1f; // default no affinity
				float affinityMultiplier = baseAffinityMultiplier;
				foreach (string attackerSchool in attackerSchools) {
					affinityMultiplier = Mathf.Max(affinityMultiplier, SchoolUtil.GetBaseDamageMultiplier(attackerSchool, itemSchools));
				}

				// Lacking school affinity adds a multiplicative debuff (in school_data.json)
				if (affinityMultiplier > baseAffinityMultiplier) {
					// We ony should use AttachedEquipment here
					AttachedEquipment equipment = info.GetAttackerEquipment();
					if (equipment) {
						affinityMultiplier += equipment.affinityAttackBonus;
					}
				}

				// now add the multiplier
				dmg *= affinityMultiplier;

				// Target school resistance
				float baseResistanceMultiplier = 0; // default no resistance
				float resistanceMultiplier = baseResistanceMultiplier;
				foreach (string itemSchool in itemSchools) {
					resistanceMultiplier = Mathf.Max(resistanceMultiplier, SchoolUtil.GetBaseResistanceMultiplier(itemSchool, attackerSchools));
				}

				// if the attacker does not have resistance to my strong school
				if (resistanceMultiplier > baseResistanceMultiplier) {
					AttachedEquipment equipment = GetComponent<AttachedEquipment>();			// Good - I can figure out the equipment from the destroyable component
					if (equipment) {
						resistanceMultiplier += equipment.affinityResistance;
					}
				}

				dmg *= (1f - resistanceMultiplier);			// Reduces the damage by the % resistance
			}
		}
			
		float dr = CalculateDamageReduction(info);
		// Apply Damage Reduction
		if (dr > 0f) {
			dmg = (1f-dr) * dmg;
			dmg = Mathf.Clamp(dmg, 0, dmg);
		}

		// see if the entity evaded or dodged this attack
		bool evaded = this.CheckEvade();
		bool dodged = false;
		if (!evaded) {
			dodged = this.CheckDodge();
		}

		result.isHit = !evaded && !dodged;
		if (!result.isHit || this.isInvulnerable) {
			dmg = 0;
		}

		if (info.regenSpellPoints && result.isHit) {
			int hitLayer = info.attackerLayer;
			if (hitLayer == 17 || hitLayer == 16){
				int thisLayer = this.gameObject.layer;
				if (thisLayer == 17 || thisLayer == 16){
					UnitStats attackerStats = info.GetAttackerStatsComponent();
					if (attackerStats != null){
						int pointsToAdd = attackerStats.SpellPointsReceivedPerSuccessfulHit;
						if (pointsToAdd > 0) {
							attackerStats.SpellPoints = attackerStats.SpellPoints + pointsToAdd;
						}
					}
				}
			}
		}

		UnitStats uStats = info.GetAttackerStatsComponent();
		if (uStats != null && uStats.FinalAttackMulti != 0) dmg *= uStats.FinalAttackMulti;

		result.appliedDamage = (int)dmg;
		// See if damage is going to kill
		bool killDamage = (CurrentHealth > 0) && ((CurrentHealth - result.appliedDamage) <= 0);
		if (killDamage) {
			GameEventUtil.SendProximityGameObjectEvent(this.gameObject, "PRE_KILLING_BLOW", 15.0f, this.gameObject.layer);
		}

		//Apply damage to object
		CurrentHealth = CurrentHealth - result.appliedDamage; // Calls back which also updates healthbar
		if (CurrentHealth < minHealth) CurrentHealth = minHealth;
		result.isKilled = (CurrentHealth <= 0);

		if (this.DestroyableAttackedCallback != null) {
			this.DestroyableAttackedCallback();
		}

		// If not already aggroed, aggro
		if (!m_aggroed) {
			Aggro(info.attacker, true, false);
		}

		if (result.appliedDamage > 0) {
			ApplyLifeSteal(info, result.appliedDamage);
		}

		// Show visual effects
		if (evaded) {
			string message = LocalizationHelper.Instance.GetText("AssaultScene_Evade");
			this.ShowMessage(message, Color.blue);
		} else if (dodged) {
			string message = LocalizationHelper.Instance.GetText("AssaultScene_Dodge");
			this.ShowMessage(message, Color.blue);
		} else if (!this.isInvulnerable) {
			string message = result.appliedDamage.ToString();
			if (info.isDetonation){
				message = LocalizationHelper.Instance.GetText("AssaultScene_Detonate", new Dictionary<string, string>() { { "damage", message } });
			}
			Color color = (this.gameObject.layer == 17) ? Color.red : Color.white;
			if(info.isCriticalStrike){
				color = Color.yellow;
			}
			this.ShowMessage(message, color, 1, info.isCriticalStrike);
		}

		// animate
		Animator anim = GetComponent<Animator>();
		if (anim != null) {
			if (dodged) {
				float rotation;
				if (info.attacker != null){
					this.transform.LookAt(info.attacker.transform);
					rotation = Random.Range (-90f, 90f);
					rotation += 180;
					this.transform.Rotate(0, rotation, 0);
				}

				anim.Play ("SlowRoll");
			} else if (result.isDamaged) {
				AnimatorStateInfo currentState = anim.GetCurrentAnimatorStateInfo(0);
				if (currentState.IsName("Idle")) { // don't play hit if it's not into a soldier/wall animation
					anim.Play("Hit");
				}
			}

		}

		if (dodged){
			GameEventUtil.SendGameObjectEvent(new GameEventData {
				sender = this.gameObject,
				receiver = this.gameObject,
				eventName = "UNIT_DODGED"
			});
		}

		if (result.isHit) {
			PFX.Notify(this, "HIT_UNIT");
			FsmEventData eventData = new FsmEventData();
			eventData.GameObjectData = info.attacker;
			GameEventUtil.SendGameObjectEvent(new GameEventData {
				sender = this.gameObject,
				receiver = this.gameObject,
				eventName = "HIT_UNIT",
				playMakerEventData = eventData
			});
		}
		if (result.isDamaged) {
			PFX.Notify(this, "DAMAGE_UNIT");
			FsmEventData eventData = new FsmEventData();
			eventData.GameObjectData = info.attacker;
			GameEventUtil.SendGameObjectEvent(new GameEventData {
				sender = this.gameObject,
				receiver = this.gameObject,
				eventName = "DAMAGE_UNIT",
				playMakerEventData = eventData
			});
			if (Messenger.HasListener("DAMAGE_UNIT")) {
				Messenger.Broadcast<GameObject, GameObject>("DAMAGE_UNIT", this.gameObject, info.attacker);
			}
		}

		float healthPercentage = CurrentHealth / unitStats.MaxHitPoints;
		if (result.isDamaged && healthPercentage < 0.25f) {
			GameEventUtil.SendGameObjectEvent(new GameEventData {
				sender = this.gameObject,
				receiver = this.gameObject,
				eventName = "DAMAGE_UNIT_BELOW_25_PERCENT"
			});
			GameEventUtil.SendProximityGameObjectEvent(this.gameObject, "ALLY_LOW_HEALTH", 15.0f, this.gameObject.layer);

			// Special state for FTUE
			if (FTUEManager.instance.IsInFTUECampaignLevel() && this.gameObject.layer == 17) {
				PlayMakerUtil.SendGlobalEvent("FTUE_LOW_HEALTH");
			}
		}

		if (result.isDamaged && info.isHeroCriticalStrike) {
			FsmEventData startExplosionEvent = new FsmEventData();
			startExplosionEvent.GameObjectData = this.gameObject; 
			GameEventUtil.SendGameObjectEvent(new GameEventData {
				sender = this.gameObject,
				receiver = this.gameObject,
				eventName = "EXPLOSION",
				playMakerEventData = startExplosionEvent
			}, true);
		}
			
		if (result.isKilled) { 
			StartDestructionSequence(info.attacker); 
			this.HideHealthBar();
		} else if (result.isDamaged) {
            ColorAnimate colorAnimate = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<ColorAnimate>(this.gameObject);
			colorAnimate.FlashDamaged();
			ThreatTracker threatTracker = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<ThreatTracker>(this.gameObject);
            threatTracker.ApplyDamageThreat(info.attacker, result.appliedDamage);
		}

		return result;
	}

	private DamageResult ApplyHeal(DamageInfo info) {
		DamageResult result = new DamageResult(this.gameObject);

		result.appliedDamage = (int)info.rawDamage;
		int healAmount = -1 * result.appliedDamage; 

		this.ShowMessage("+" + healAmount, Color.green, 1.0f);
		CurrentHealth += healAmount; // calls back which also modifies healthbar

		if (this.DestroyableHealedCallback != null) {
			this.DestroyableHealedCallback();
		}

		return result;
	}

	private void ApplyLifeSteal(DamageInfo info, int appliedDamage) {
		if (info.lifeStealPercent > 0) {
			DestroyableObject attacker = info.GetAttackerDestroyableComponent();
			if (attacker != null && !attacker.destroyed) {
				float amount = info.lifeStealPercent * appliedDamage;
				attacker.Attacked(new DamageInfo(null, -amount));
			}
		}
	}

	public DamageResult Attacked(DamageInfo info) {
		if (!base.enabled || info == null) {
			return null;
		}
		
		if (this.destroyed || !this.isTargetable) {
			return null;
		}

		DamageResult result = null;
		if (!info.isHeal) {
			result = ApplyDamage(info);
		} else {
			result = ApplyHeal(info);
		}

		return result;
	}

	public void Aggro(GameObject aggroer, bool aggroAllies, bool playAnimation = true) {
		if (m_aggroed) {
			return;
		}
		m_aggroed = true;

		bool isControlledHero = false;
		if (SwapHero.instance && SwapHero.instance.currentHero == this.gameObject && !SwapHero.instance.isAutoPilotEnabled) {
			isControlledHero = true;
		}

		bool isStationaryUnit = false;
		if(this.gameObject.GetComponent<Stationary>() != null){
			isStationaryUnit = true;
		}

		// play aggro animation
		if (!isControlledHero) {
			Animator anim = GetComponent<Animator>();
			if (anim != null) {				
				AnimatorStateInfo currentState = anim.GetCurrentAnimatorStateInfo(0);
				// don't play aggro if it's not into a soldier/wall animation
				if (currentState.IsName("Idle") && playAnimation) {
					anim.SetTrigger("AggroTrigger");
					GameEventUtil.SendGameObjectEvent(new GameEventData {
						sender = this.gameObject,
						receiver = this.gameObject,
						eventName = "UNIT_AGGROED"
					});
				}

			}

			if(!isStationaryUnit){
				this.ShowMessage("!", Color.yellow, 0.5f);
			}
		}

		if (aggroer != null) {
			if(!isStationaryUnit){
				this.transform.LookAt(aggroer.transform);
			}
			// aggro my allies if allowed
			if (aggroAllies) {
				if (this.gameObject.layer == 17){
                    SpawnedFromPlot plot = this.gameObject.GetComponent<SpawnedFromPlot>();
					if (plot != null) {
						plot.AggroPlotAllies(this.gameObject, aggroer);
					}
				} else if (this.gameObject.layer == 16) {
					if (SwapHero.instance != null) {
						SwapHero.instance.AggroHeroes(this.gameObject, aggroer);
					}
				}
			}

			// track that the aggroer got aggro to me
			ThreatTracker threatTracker = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<ThreatTracker>(this.gameObject);
            threatTracker.ApplyInitialAggroThreat(aggroer);
		}

		Attack attackComp = this.gameObject.GetComponent<Attack>();
		if (attackComp != null) {
			attackComp.CreateUnitIndicator();
		}

		ActiveAbilityTracker abilityTracker = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<ActiveAbilityTracker>(this.gameObject);
		abilityTracker.ResetActivation();
	}

	public void CancelDeathTween() {
		LeanTween.cancel(this.gameObject);
	}

	public void StartDestructionSequence() {
		StartDestructionSequence(null);
	}

	public void StartDestructionSequence(GameObject killer) {
		//When destroyed, stop listening for these events
		if (Messenger.HasListener("HEALTH_POTION_COLLECTED"))
			Messenger.RemoveListener("HEALTH_POTION_COLLECTED", OnCollectHealthPotion);
		if (Messenger.HasListener("CRITICAL_POTION_COLLECTED"))
			Messenger.RemoveListener("CRITICAL_POTION_COLLECTED", OnCollectCriticalPotion);
		if (Messenger.HasListener("SPELL_POTION_COLLECTED"))
			Messenger.RemoveListener("SPELL_POTION_COLLECTED", OnCollectSpellPotion);
		if (Messenger.HasListener("ARMOR_UP_POTION_COLLECTED"))
			Messenger.RemoveListener("ARMOR_UP_POTION_COLLECTED", OnCollectArmorUpPotion);
		if (Messenger.HasListener("ATTACK_DAMAGE_UP_POTION_COLLECTED"))
			Messenger.RemoveListener("ATTACK_DAMAGE_UP_POTION_COLLECTED", OnCollectAttackDamageUpPotion);

		// to accomodate if the destroy is coming via the ultimate
		CurrentHealth = 0; // calls unitStatsChanged which also sets the health bar display. it does this on a prefab by prefab level so it doesn't call back for each unit

		Locomotion loco = GetComponent<Locomotion>();
		if(loco != null) {
			loco.ChaseTarget = null;
			Destroy(loco);
		}

		Attack attack = GetComponent<Attack>();
		if (attack) attack.Target=null;

		UnitStats unitStat = GetComponent<UnitStats>();
		if(unitStat != null) {
			unitStat.DetachAllModifiers();
		}

		Animator anim = GetComponent<Animator>();
		if(anim) {
			anim.Play ("Death");
			UltraSoundManager.instance.PlayClip(AudioClipName.UnitDeathDefender, false);
		}

		Collider[] colliders = GetComponents<Collider>();
		foreach (Collider collider in colliders) {
			collider.enabled = false;
		}

		m_timeOfDestroyed = Time.time;

		SetOutlineZero();

		// stop unit indicators
		ParticleSystemUtil.StopEmitters(this.gameObject);

		if (this.destroyOnDeath) {
			// Start tween
			DestroyAfterDelay destroyCommand = gameObject.AddComponent<DestroyAfterDelay>();
			destroyCommand.Delay = DelayBeforeDeathTween - 0.01f;

			// End animation
			this.Invoke("DeathAnimationEnd", destroyCommand.Delay - 0.1f);
			
			if (this.TweenDownOnDeath > 0f) {
				LeanTween.moveLocalY(this.gameObject, -TweenDownOnDeath, destroyCommand.Delay);
			}
			// We need to disable the buildings colliders so that they don't cause issues blocking units that they
			// would path around
			if (this.gameObject.tag == "building") {
				this.transform.GetComponent<Collider>().enabled = false;
			}

			LeanTween.scale(this.gameObject,new Vector3(0.1f, 0.1f, 0.1f), 0.1f).setDelay(DelayBeforeDeathTween - 0.3f);
		}

		if (destroyedPfxObject) {
			GameObject destroyedPfx = ObjectPoolManager.instance.Get(destroyedPfxObject);
			destroyedPfx.transform.position = new Vector3(this.transform.position.x, 0.2f, this.transform.position.z);
			destroyedPfx.transform.rotation = this.transform.rotation;			// This assumes there's no parent object

			// Remove object after it is done playing its particle effects
			ObjectPoolManager.instance.Release(destroyedPfx, DESTROYED_PFX_REMOVAL_TIME);
		}

		PlayMakerFSM[] fsm = GetComponents<PlayMakerFSM>();
		foreach (PlayMakerFSM script in fsm) {
			script.enabled = false;
		}

		// For the shadow, let's make sure to remove the effect
		Shadow shadow = GetComponent<Shadow>();
		if(shadow != null) {
			shadow.RemoveShadow();
		}

		LootDropper lootdropper = GetComponent<LootDropper>();
		if (lootdropper != null) {
			lootdropper.Drop(1.0f);
		}

		if (SwapHero.instance && SwapHero.instance.currentHero == killer) {
            Jallatro.Utils.PlayMakerUtil.SendGlobalEvent("LEADER_DESTROYED_DESTROYABLE");
		}

		if(Messenger.HasListener("DESTROYABLE_DESTROYED")){
			Messenger.Broadcast<GameObject, GameObject>("DESTROYABLE_DESTROYED", this.gameObject, killer);
		}

		// Used by AchievementTracker for Achievements
		if(Messenger.HasListener("KILLED_UNIT")){
			Messenger.Broadcast<GameObject, GameObject>("KILLED_UNIT", this.gameObject, killer);
		}

		GameEventUtil.SendGameObjectEvent(new GameEventData {
			sender = this.gameObject,
			receiver = this.gameObject,
			eventName = "KILLED_UNIT"
		});
		PFX.Notify(this, "KILLED_UNIT");
	}

	private void SetOutlineZero() {
		// Turn off outline
		Shader normalShader = Shader.Find("Mobile/Diffuse");
		foreach (Renderer r in this.gameObject.GetComponentsInChildren<Renderer>()) {
			if (r.material.shader.name == "Outlined/Silhouetted Diffuse") {
				r.material.shader = normalShader;
			}
		}
	}

	/*
	 * Properties
	 */
	public bool destroyed {
		get {
			if (this.m_started) {
                if(CurrentHealth <= 0){
                    return true;
                }
			}
			return false;
		}
	}

    public bool aggroed { 
        get {
            return this.m_aggroed;
        } 
	}

	public int MaxHealth {
		get {
			if (this.unitStats != null) {
				return (int)this.unitStats.MaxHitPoints;
			} else {
				return 0;
			}
		}
    }

	public int CurrentHealth {
		get {
			if (this.unitStats != null) {
				return (int)this.unitStats.HitPoints;
			} else {
				return 0;
			}
		}
		set {
			if(value > MaxHealth) {
				value = MaxHealth;
			}
			if (this.unitStats != null) {
				this.unitStats.HitPoints = value;
				// GameObject can still be null if we are destroyed but this object has not invoked its Destroy
				if (this.gameObject != null && (this.gameObject.layer != 18)) {
					// there seems to be a problem with OnStatsChange not firing quite often enough when there is damage. update should fix it
					this.OnStatsChange(this.unitStats);
					this.UpdateHealthBar();
				}
			}
		}
	}

	private void OnCollectCriticalPotion () {
		if (this.destroyed) {
			return;
		}
		
        string message = LocalizationHelper.Instance.GetText("AssaultScene_CriticalPotion");

		this.ShowMessage(message, Color.yellow, 1, true);
		GameObject criticalPotionEffect = UltraAssetManager.Load("Effects/PrecisionEffect") as GameObject;
		if (criticalPotionEffect != null && this.gameObject != null) {
			EffectUtil.AttachEffect(this.gameObject, this.gameObject, criticalPotionEffect, "criticalPotion", 0);
		}
		if (this.unitStats != null) {
			OnStatsChange(this.unitStats);
		}
	}

	private void OnCollectArmorUpPotion () {
		if (this.destroyed) {
			return;
		}
		
		string message = LocalizationHelper.Instance.GetText("AssaultScene_ArmorUpPotion");

		this.ShowMessage(message, Color.grey, 1, true);
		GameObject armorUpPotionEffect = UltraAssetManager.Load("Effects/HolyArmorEffect") as GameObject;
		if (armorUpPotionEffect != null && this.gameObject != null) {
			EffectUtil.AttachEffect(this.gameObject, this.gameObject, armorUpPotionEffect, "armorUpPotion", 50);
		}
		if (this.unitStats != null) {
			OnStatsChange(this.unitStats);
		}
	}

	private void OnCollectAttackDamageUpPotion () {
		if (this.destroyed) {
			return;
		}

		string message = LocalizationHelper.Instance.GetText("AssaultScene_AttackDamageUpPotion");

		this.ShowMessage(message, Color.magenta, 1, true);
		GameObject attackDamageUpPotionEffect = UltraAssetManager.Load("Effects/EnrageEffect") as GameObject;
		if (attackDamageUpPotionEffect != null && this.gameObject != null) {
			EffectUtil.AttachEffect(this.gameObject, this.gameObject, attackDamageUpPotionEffect, "attackDamageUpPotion", 50);
		}
		if (this.unitStats != null) {
			OnStatsChange(this.unitStats);
		}
	}

	private void OnCollectSpellPotion(){
		if(this.destroyed){
			return;
		}

		string message = LocalizationHelper.Instance.GetText("AssaultScene_SpellPotion");

		this.ShowMessage(message, new Color(0, 0.5f, 1.0f), 1, true);

		if(this.unitStats != null){
			this.unitStats.SpellPoints = this.unitStats.MaxSpellPoints;
			this.OnStatsChange(this.unitStats);
		}
	}

	private void OnCollectHealthPotion () {
		if (this.destroyed) {
			return;
		}
		
		float healValue = 0.50f;
		float healAmount = healValue * this.MaxHealth;
		Attacked(new DamageInfo(null, -healAmount));
		if (this.unitStats != null) {
			OnStatsChange(this.unitStats);
		}
	}

	private void UpdateHealthBar() {
		if (this.m_attachedHealthBar != null) {
			this.m_attachedHealthBar.healthBar.tweenValue = this.CurrentHealth;
			this.m_attachedHealthBar.healthBar.maxValue = this.MaxHealth;
		}
	}

	/*
	 * Callbacks
	 */
	private void OnStatsChange (UnitStats unitStats) {
		if (this.destroyed) {
			return;
		}

		// If not visible to the camera, we don't need to update the UI
		if (this.m_renderer != null && this.m_renderer.isVisible) {
			RefreshHealthBar();
		}
	}
    
	public float TimeSinceDestroyed {
		get {
			return Time.time - this.m_timeOfDestroyed;
		}
	}

	public void ShowHealthBar () {
		if (this.m_attachedHealthBar == null && this.m_unitStats != null) {
			GameObject obj = ObjectPoolManager.instance.Get("gui/widgets/AttachableHealthBar");

			if (obj != null) {
				if (this.m_attachedHealthBar == null) {
					this.m_attachedHealthBar = obj.GetComponent<AttachableHealthBar>();
				}
				if (this.m_attachedHealthBar != null) {
					this.m_attachedHealthBar.gameObject.transform.localScale = new Vector3(m_unitStats.UnitSize, this.m_unitStats.UnitSize, this.m_unitStats.UnitSize);

					// Each game object can customize the healthbar position if necessary
					this.m_attachedHealthBar.gameObject.transform.Translate(0, this.healthBarVerticalOffset, 0);
					this.m_attachedHealthBar.Attach(this.gameObject);
					this.m_attachedHealthBar.healthBar.healthColor = this.gameObject.layer == 16 ? HealthBarBehaviour.HealthColor.Friend : HealthBarBehaviour.HealthColor.Foe;
					this.m_attachedHealthBar.healthBar.currentValue = this.MaxHealth;
					this.m_attachedHealthBar.healthBar.maxValue = this.MaxHealth;
					this.m_healthBar = obj.GetComponentInChildren<HealthBarBehaviour>();
					if(ArenaHelper.instance.IsArenaMode()){
						DisplayTeamBadge();
					} else {
						HideTeamBadge();
					}
				}
			}
		}
	}

	public void DisplayTeamBadge(){
		UpdateHealthBar();
		if(this.m_attachedHealthBar){
			this.m_attachedHealthBar.EnableTeamBadge(true);
		}
	}

	public void HideTeamBadge(){
		UpdateHealthBar();
		if(this.m_attachedHealthBar){
			this.m_attachedHealthBar.EnableTeamBadge(false);
		}
	}

	public void HideHealthBar() {
		if (this.m_attachedHealthBar != null) {
			ObjectPoolManager.instance.Release(this.m_attachedHealthBar.gameObject, 0);
			this.m_attachedHealthBar = null;
		}
	}

	public void RefreshHealthBar () {
		if(this.showHealthBar){
			// show health bar for our team
			if (this.gameObject.layer == 16) {
				this.ShowHealthBar();
				this.UpdateHealthBar();
				// This hero is controlled by the player. We want a special color here as it approaches its threshold
				if (SwapHero.instance && SwapHero.instance.currentHero == this.gameObject && this.m_healthBar) {
					this.m_healthBar.usePurpleHealthBar = true;
				}
			} else if (this.CurrentHealth > 0 && this.MaxHealth > 0 && this.CurrentHealth < this.MaxHealth) { // show health bar IFF we are damaged
				// show health bar for enemies if they are damaged
				this.ShowHealthBar();
				this.UpdateHealthBar();
			} else{ // Our health == our max, and we are an enemy
				if(this.hideHealthBarUntilDamaged){
					this.HideHealthBar();
				} else{
					this.ShowHealthBar();
				}
			}
		}
	}

	/*
	 * Weapon callbacks
	 */
	void OnTriggerEnter(Collider other) {
		if (other.tag == "Weapon") {
			Weapon otherWeaponComponent = other.GetComponent<Weapon>();
			if (otherWeaponComponent != null) {
				if(otherWeaponComponent.owner.layer == this.gameObject.layer){ // don't hit myself
					return;
				} 

				if(otherWeaponComponent.HasFlag(Weapon.WeaponFlags.Melee)){
					// Let's set up Damage Info for applying damage
					DamageInfo info = new DamageInfo(otherWeaponComponent.owner, otherWeaponComponent.Damage);
					info.isCriticalStrike = otherWeaponComponent.Critical;

					// Settings used for applying damage
					UnitStats uStats = info.GetAttackerStatsComponent();
					if (uStats != null) {
						info.regenSpellPoints = !uStats.isExecutingAnyAbility;
						info.lifeStealPercent = uStats.CurrentLifeSteal;
					}

					// Apply damage
					DamageResult result = this.Attacked(info);

					// finish up attack sequence
					otherWeaponComponent.WeaponHitTarget(result);
				}
			}
		} else if (other.tag == "Explosive") {
			Explosive explosive = other.GetComponent<Explosive>();
			if (explosive != null) {
				explosive.ExplosionHitTarget(this.gameObject);
			}
		} else if (other.tag == "Storm") {
			Storm storm = other.GetComponent<Storm>();
			if (storm != null) {
				storm.TargetEnteredStorm(this.gameObject, true);
			}
		}

	}

	void OnTriggerStay(Collider other) {
		if (other.tag == "Storm") {
			Storm storm = other.GetComponent<Storm>();
			if (storm != null) {
				storm.TargetStayedInStorm(this.gameObject);
			}
		}
	}

	private void DeathAnimationEnd() {
		GameEventUtil.SendGameObjectEvent(new GameEventData {
			sender = this.gameObject,
			receiver = this.gameObject,
			eventName = "DESTROYABLE_REMOVED"
		});

		Destroy(this.gameObject);
	}

	public List<GameObject> PFXList() {
		List<GameObject> list = null;
		if (this.destroyedPfxObject != null) {
			list = new List<GameObject>();
			list.Add(this.destroyedPfxObject);
		}

		return list;
	}

	public void DestroyIn(float time) {
		Invoke("StartDestructionSequence", time);
	}

	void OnApplicationQuit() {
		CancelInvoke();
	}

	public void OnDisable() {
		if (this.m_attachedHealthBar != null) {
			GameObject.Destroy(this.m_attachedHealthBar.gameObject);
		}
	}

    public static bool IsDestroyed(GameObject go) {
        bool isDestroyed = true;
        if (go != null) {
            DestroyableObject d = go.GetComponent<DestroyableObject>();
            if (d != null) {
                isDestroyed = d.destroyed;
            }
        }

        return isDestroyed;
    }

    public static void ForceDestructionSequence(GameObject go) {
        if (go != null) {
            DestroyableObject destroyableObject = go.GetComponent<DestroyableObject>();
            if (destroyableObject != null) {
                destroyableObject.StartDestructionSequence();
            }
        }
    }
}
