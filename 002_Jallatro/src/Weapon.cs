using UnityEngine;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Utils;
using System;

public class Weapon : Equipment
{
	/// <summary>
	/// enum for weapon flags (for things like weapon types).
	/// This could be used as bit values as well.
	/// </summary>
	[Flags]
	public enum WeaponFlags {
		Melee = 0x01,
		Ranged = 0x02,
		Caster = 0x04
	}
	
	/// <summary>
	/// Weapon hit callback is called when a weapon has hit a character.
	/// This is useful for things like modifying a given damage output.
	/// </summary>
	public delegate void WeaponHitCallback(Weapon self, DamageResult damageResult);
	public WeaponHitCallback HitCallback;
	
	/// <summary>
	/// This is analogous to the weapon damage.  This is not the final damage
	/// If there is a unitstats component attached to the owner, we will use the
	/// attack damage defined in there, otherwise we will attempt to use equipment
	/// stats to try and figure out the damage
	/// </summary>
	public float AttackDamage {
		get
		{
			float damage = 0.0f;
			if(this.m_ownerStats)
			{
				damage += this.m_ownerStats.AttackDamage;
			}
			else if(this.m_equipmentStats)
			{
				damage += this.m_equipmentStats.BaseAttackDamage;
				damage += this.m_equipmentStats.PerLevelAttackDamage * this.m_equipmentStats.level;
			}
			return damage;
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is a critical damage hit.
	/// </summary>
	/// <value><c>true</c> if this instance is critical; otherwise, <c>false</c>.</value>
	public bool Critical {
		get {
			return this.m_isCritical;
		}
	}
	
	/// <summary>
	/// This is the final damage to be applied to the character.
	/// Critical chance is taken into account.  
	/// </summary>
	/// <value>The damage.</value>
	public float Damage {
		get {
			float damage = this.AttackDamage;
			this.m_isCritical = false;
			if(damage > 0.0f && this.m_ownerStats != null)
			{
				if(UnityEngine.Random.value < this.m_ownerStats.ChanceOfCritical)
				{
					this.m_isCritical = true;
					damage *= 2.0f;
				}
			}
			return damage;
		}
	}
	
	/// <summary>
	/// The attackrange comes from the owner's stats.  If no attack range is specified
	/// 0.0f is returned
	/// </summary>
	/// <value>The attack range.</value>
	public float AttackRange {
		get {
			float range = 0.0f;
			if(this.m_ownerStats) 
			{
				range = this.m_ownerStats.AttackRange;
			}
			return range;
		}
	}
	
	/// <summary>
	/// The projectile speed comes from the equipment.  If no projectile speed is specified
	/// 20.0f is returned
	/// </summary>
	/// <value>The projectile speed.</value>
	public float ProjectileSpeed {
		get {
			float speed = 0.0f;
			if(this.m_equipmentStats)
			{
				speed = this.m_equipmentStats.ProjectileSpeed;
			}
			
			// protection
			if(UnityEngine.Mathf.Approximately(speed, 0.0f))
			{
				speed = 20.0f;
			}
			return speed;
		}
	}
	
	[SerializeField, Jallatro.Utils.EnumMaskField]
	public WeaponFlags flags;
	public GameObject projectilePrefab;
	public float chanceOfHitEffectTarget;
	public GameObject HitEffectTarget;
	public float chanceOfHitEffectSelf;
	public GameObject HitEffectSelf;
	public bool forceCardinalFiringDirection;		// will enforce that the projectile will only fire in the zero, x axis, or the z axis
	public bool forceUseSpawnPointFiringDirection;
	private bool m_isCritical;
	private bool m_isActivated;

	public Vector3 projectileSpawnPoint = Vector3.zero;

	protected override void Start() 
	{
		base.Start();
		this.gameObject.tag = "Weapon";
		Collider c = this.GetComponent<Collider>();
		if(c != null)
		{
			if(!this.HasFlag(WeaponFlags.Melee))
			{
				Debug.LogWarning(this.gameObject.name + " only melee weapons need colliders.");
			}
			c.enabled = false;
		}
		else 
		{
			if(this.HasFlag(WeaponFlags.Melee))
			{
				Debug.LogWarning(this.gameObject.name + " is a melee weapon, and missing a collider.");
			}
		}
		
		// just help life a little bit
		if(this.weaponTrailPrefab)
		{
			this.m_weaponTrail = MonoBehaviour.Instantiate(this.weaponTrailPrefab) as MeleeWeaponTrail;
			this.m_weaponTrail.gameObject.transform.parent = this.gameObject.transform;
			this.m_weaponTrail.gameObject.transform.localPosition = Vector3.zero;
			this.m_weaponTrail.gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
			this.m_weaponTrail.gameObject.name = "Trail";
		}
		
		if(this.m_weaponTrail != null)
		{
			this.m_weaponTrail.Emit = false;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="Weapon"/> is activated.
	/// </summary>
	/// <value>
	/// <c>true</c> if activated; otherwise, <c>false</c>.
	/// </value>
	public bool Activated {
		get {
			return this.m_isActivated;
		}
	}

	public bool HasFlag(WeaponFlags flags) 
	{
		bool has = (this.flags & flags) == flags;
		return has;
	}
	
	/// <summary>
	/// Activate the weapon, so that it can emit hits, etc.  only activate if the
	/// weapon is a melee weapon.  This will handle if there is simply animation 
	/// being played.
	/// </summary>
	public void Activate() 
	{
		Collider c = this.GetComponent<Collider>();
		if(c != null){
			c.enabled = true;
			
			// by calling Ignore collision here, we can guarantee that the weapon
			// and the owner have been initialized.
			Physics.IgnoreCollision(this.m_owner.GetComponent<Collider>(), c);
			if(!QualitySettingsUtil.IsLowEndDevice())
				this.ShowWeaponTrail();
		}
		this.m_isActivated = true;
	}
	
	/// <summary>
	/// Deactivate the weapon so that it should no longer emit hits.  deactivate
	/// should only make the weapon stop emitting hits.  There is no animation
	/// played.
	/// </summary>
	public void Deactivate() 
	{
		Collider c = this.GetComponent<Collider>();
		if(c != null)
		{
			c.enabled = false;
			if(!QualitySettingsUtil.IsLowEndDevice())
				this.HideWeaponTrail();
		}
		this.m_isActivated = false;
	}

	/// <summary>
	/// If the weapon trail is set, show it at the start of an attack.
	/// </summary>
	void ShowWeaponTrail()
	{
		MeleeWeaponTrail[] trails = this.GetComponentsInChildren<MeleeWeaponTrail>();
		foreach (MeleeWeaponTrail trail in trails) {
			trail.Emit = true;
			trail.SetEmitTime(5.0f);
		}
	}

	void HideWeaponTrail()
	{
		MeleeWeaponTrail[] trails = this.GetComponentsInChildren<MeleeWeaponTrail>();
		foreach (MeleeWeaponTrail trail in trails) {
			trail.Emit = false;
		}
	}

	/// <summary>
	/// This function should be called when the weapon hits a target.
	/// This would be called by the Hit child of the attack component
	/// </summary>
	/// <param name="damageResult">the result of the hit</param>
	public void WeaponHitTarget(DamageResult damageResult)
	{
		if(damageResult == null || !damageResult.isHit)
			return;

		PFX.Notify(this,"HIT_UNIT");
		if(this.HitCallback != null)
		{
			this.HitCallback(this, damageResult);
		}
		
		// only apply hit effects when the unit is a character.
		if (this.m_owner.layer == Layers.HEROES && damageResult.GetDefenderLayer() == Layers.GUARDIANS ||
		    this.m_owner.layer == Layers.GUARDIANS && damageResult.GetDefenderLayer() == Layers.HEROES){
			if(this.HitEffectTarget != null && !damageResult.isKilled){
				if(UnityEngine.Random.value < this.chanceOfHitEffectTarget){
					EffectUtil.AttachEffect(this.m_owner, damageResult.defender, this.HitEffectTarget);
				}
			}
			
			if(this.HitEffectSelf != null)
			{
				if(UnityEngine.Random.value < this.chanceOfHitEffectSelf)
				{
					EffectUtil.AttachEffect(this.m_owner, this.m_owner, this.HitEffectSelf);
				}
			}
		}
	}

	int GetEnemyLayer() {
		if (m_owner.layer == Layers.HEROES) {
			return Layers.GUARDIANS;
		}
		return Layers.HEROES;
	}

	public void ProjectileHitTarget(DamageResult damageResult)
	{
		this.WeaponHitTarget(damageResult);
		
		// play sound fx stuff
		if(this.HasFlag(WeaponFlags.Caster)) {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.HitCaster);
		} else {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.HitRanged);
		}
	}
	
	/// <summary>
	/// This function should be called when the weapon fires a projectile.
	/// 
	/// The function should be modified to include necessary behavior
	/// </summary>
	public void OnProjectileFire(bool requireNonMelee = true)
	{		
		// don't fire projectiles from melee weapons by default
		if(requireNonMelee && !HasFlag(WeaponFlags.Ranged) && !HasFlag(WeaponFlags.Caster))
		{
			return;
		}
			
		int projectileCount = 1;
		// if the weapon fire delegate is set, we will use that instead.
		WeaponFireDelegate fireDelegate = this.GetHighestPriorityFiringDelegate();
		if(fireDelegate != null)
		{
			fireDelegate.BeginFire();
			projectileCount = fireDelegate.projectileCount;
		}
		
		for(int i = 0; i < projectileCount; i++)
		{
			GameObject projectileObject = null;
			if(fireDelegate != null)
			{
				projectileObject = fireDelegate.CreateProjectile();
			}
			
			// if not created, take one from the pool
			if(projectileObject == null)
			{
				projectileObject = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(this.projectilePrefab);
			}
			
			Collider weaponCollider = this.GetComponent<Collider>();
			Collider projectileCollider = projectileObject.GetComponent<Collider>();
			
			// don't want to hit weapon.
			if(weaponCollider != null && weaponCollider.enabled 
			   && projectileCollider != null && projectileCollider.enabled)
			{
				Physics.IgnoreCollision(weaponCollider, projectileCollider);
			}
			
			projectileObject.transform.parent = this.transform;
			projectileObject.transform.localPosition = Vector3.zero;
			Vector3 eulerAngles = projectileObject.transform.TransformDirection(this.projectileSpawnPoint);
			projectileObject.transform.localPosition = eulerAngles;
			
			Vector3 firingDirection = this.owner.transform.forward;
			
			// autoaim, if we have an enemy
			Attack ownerAttack = this.owner.GetComponent<Attack>();
			GameObject target = null;
			if(ownerAttack != null && ownerAttack.Target != null)
			{
				target = ownerAttack.Target;
				Vector3 enemyPosition = target.transform.position;
				Bounds enemyBounds = target.GetComponent<Collider>().bounds;
				enemyPosition.y = enemyBounds.center.y;
				firingDirection = enemyPosition - projectileObject.transform.position;
				firingDirection.Normalize();
			}
			
			// if we have a spawnpoint that defines where the unit should be facing, use that.
			if(this.forceUseSpawnPointFiringDirection)
			{
				SpawnedFromPlot spawn = owner.GetComponent<SpawnedFromPlot>();
				if(spawn != null && spawn.spawnPoint != null)
				{
					firingDirection = spawn.spawnPoint.transform.forward;
					firingDirection.Normalize();
				}
			}
			
			if(this.forceCardinalFiringDirection)
			{
				if(Mathf.Abs(firingDirection.z) > Mathf.Abs(firingDirection.x)) {
					firingDirection.x = 0.0f;
				} else {
					firingDirection.z = 0.0f;
				}
				firingDirection.Normalize();
			}
	
			projectileObject.transform.parent = null;
			projectileObject.transform.rotation = Quaternion.LookRotation(firingDirection);
			
			Projectile projectile = projectileObject.GetComponent<Projectile>();
			Rigidbody rigidBody = projectileObject.GetComponent<Rigidbody>();
	
			projectile.Reset();
			DamageInfo damage = new DamageInfo(this.owner, this.Damage);
			damage.isCriticalStrike = this.m_isCritical;
			UnitStats stats = damage.GetAttackerStatsComponent();
			if(stats != null){
				damage.regenSpellPoints = !stats.isExecutingAnyAbility;	// projectile based attacks may regen spell points while abilities are executing.  
				damage.lifeStealPercent = stats.CurrentLifeSteal;
			}
			projectile.SetDamage(damage);
			projectile.SetDesiredTarget(target);
			projectile.SetDesiredTargetLayer(GetEnemyLayer());
			projectile.SetVelocity(firingDirection * this.ProjectileSpeed);
			projectile.SetAutoKillDistance(this.AttackRange);
			projectile.TargetHitCallback = this.ProjectileHitTarget;
			
			if(fireDelegate != null)
			{
				fireDelegate.ModifyProjectile(this.owner, target, projectileObject);
			}
		}
		
		if(fireDelegate != null)
		{
			fireDelegate.EndFire();
			fireDelegate = null;
		}
		
		// play sound fx stuff
		if(this.HasFlag(WeaponFlags.Caster)) {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.AttackCaster);
		} else {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.AttackRanged);
		}
		
		GameEventData eventData = new GameEventData();
		eventData.sender = this.owner;
		eventData.receiver = this.owner;
		eventData.eventName = "PROJECTILE_THROWN";
		eventData.playMakerEventData = null;
		GameEventUtil.SendGameObjectEvent(eventData, false);
	}

	// defend against multiple
	WeaponFireDelegate GetHighestPriorityFiringDelegate()
	{
		int priority = int.MinValue;
		WeaponFireDelegate ret =  null;
		
		WeaponFireDelegate[] delegates = this.GetComponents<WeaponFireDelegate>();
		foreach (WeaponFireDelegate d in delegates)
		{
			if(d.priority > priority)
			{
				ret = d;
				priority = ret.priority;
			}
		}
		
		return ret;
	}

	public MeleeWeaponTrail weaponTrailPrefab;
	private MeleeWeaponTrail m_weaponTrail;
}
