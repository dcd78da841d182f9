/*
 * Runs a unit's attacks by overriding the UnitBehaviour hooks: CanTrigger decides whether an
 * automatic attack may start, and Trigger either attacks at once or first pulses a warning, stops
 * movement and schedules DoAttack after PreAttackTime. DoAttack turns the unit toward Target and
 * starts a single or combo attack animation through the Animator. Weapons found under the unit in
 * Start, and weapons attached later through Provision, report hits to WeaponHit, which sends game
 * events and either applies impact force or clears the target on a kill. The Target setter keeps
 * the pooled target indicators in step with the current target, and OnDestroy unhooks the weapon
 * and provisioning callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

using Jallatro.Utils;
using Jallatro.Constants;
using Jallatro.Data.Models;

public class Attack : UnitBehaviour
{
    public delegate void OnAttack(UnityEngine.GameObject target);
    public delegate void OnHit(UnityEngine.GameObject target);

    /// <summary>
    /// When false, CanTrigger always refuses, Trigger attacks immediately unless the unit is
    /// rolling, and DoAttack may choose a single attack instead of a combo.
    /// </summary>
    public bool AutoAttack = true;
    /// <summary>
    /// Animator state names: only the first entry is played directly, and the list length is
    /// written to the AttackCount parameter; an empty list makes both attack paths return without
    /// animating.
    /// </summary>
    public List<string> AttackAnimation = new List<string>() { "Attack" };
    /// <summary>
    /// Delay in seconds before DoAttack runs, used only for auto-attacking units on layer 17 when
    /// it is above zero.
    /// </summary>
    public float PreAttackTime;
    public bool disableRotations;
    public bool skipSphereCheckBeforeAttacking;

    public UnityEngine.LayerMask TargetMask;

    /// <summary>
    /// Invoked at the end of every DoAttack that gets past its early checks, with the current
    /// Target, which may be null.
    /// </summary>
    public OnAttack OnAttackCallback;
    /// <summary>
    /// Invoked from WeaponHit with the defender, only on hits that did not kill.
    /// </summary>
    public OnHit ApplyWeaponHitEffectsCallback;

    /// <summary>
    /// Filled in Start and kept current by ProvisioningUpdate; DoUpdate treats index 0 as the melee
    /// weapon.
    /// </summary>
    private List<Weapon> m_weapons = new List<Weapon>();

    /// <summary>
    /// Source of the target for units with AutoAttack off; it is created on demand in
    /// UpdateTargetFromTargetting for objects on layer 16.
    /// </summary>
    protected Targetting m_targetting;
    private UnityEngine.GameObject m_targetIndicator;
    private UnityEngine.GameObject m_primaryTargetIndicator;

    /// <summary>
    /// Gates the normal target indicator; CreateTargetIndicator is only reached while this is true,
    /// so the primary indicator depends on it as well.
    /// </summary>
    private bool m_allowTargetIndicator;

    private UnitIndicator m_unitIndicator;

    protected override void Start()
    {
        // Destroy in Unity removes the component at the end of the frame, so the rest of Start
        // still runs in this case.
        if (GameHelper.IsCity())
            GameObject.Destroy(this);

        base.Start();

        // Each weapon under the unit gets WeaponHit as its hit handler; the same list is walked
        // again in OnDestroy to remove it.
        Weapon[] weapons = GetComponentsInChildren<Weapon>();
        foreach (Weapon weapon in weapons)
        {
            weapon.HitCallback += WeaponHit;
            m_weapons.Add(weapon);
        }

        Provision.ProvisioningCallback += ProvisioningUpdate;
    }

    void OnDestroy()
    {
        // Unsubscribes from the static provisioning callback so it does not keep calling into a
        // destroyed component.
        Provision.ProvisioningCallback -= ProvisioningUpdate;

        // Remove event listener when done
        foreach (Weapon weapon in m_weapons)
            weapon.HitCallback -= WeaponHit;

        DestroyTargetIndicator();
    }

    /// <summary>
    /// Releases the pooled indicators, which are parented to the target, so they do not stay
    /// visible while this component is disabled.
    /// </summary>
    private void OnDisable()
    {
        DestroyTargetIndicator();
    }

    protected override float GetTriggerInterval()
    {
        // CanTrigger compares TimeSinceLastTrigger against this value to space out automatic
        // attacks.
        return UnitStats.TimeBetweenAttacks;
    }

    public override void Trigger()
    {
        if (enabled == false)
            return;

        if (AutoAttack == false)
        {
            // Manual attacks are not blocked by CanTrigger, so this rolling check is the only
            // animation guard on that path.
            if (!IsRolling())
                DoAttack();
        }
        // if the attack has preattack time, perform preattack
        else if (gameObject.layer == 17 && PreAttackTime > 0)
        {
            if (!IsAttacking())
            {
                // The pulse only starts when the unit is not already in a combat-tagged state, so
                // repeated triggers during an attack do not restart it.
                ColorAnimate colorAnimate = GameObjectUtil.GetOrCreateComponent<ColorAnimate>(gameObject);
                colorAnimate.PulsePreattack();
            }

            // Stop movement
            Locomotion locomotion = gameObject.GetComponent<Locomotion>();
            if (locomotion != null && locomotion.IsMoving())
            {
                locomotion.Stop();
            }

            // Invoke looks the method up by its name string, so renaming DoAttack silently stops
            // the delayed attack.
            Invoke("DoAttack", PreAttackTime);
        }
        else
        {
            DoAttack();
        }
    }

    /// <summary>
    /// Attacks the closest living target on the given layers within the unit's aggro radius, or
    /// just swings when there is none.
    /// </summary>
    public void TryAttackClosestTarget(int targetMask)
    {
        // The search radius is AggroRadius when stats exist; otherwise it falls back to
        // TriggerDistance, the attack range computed below.
        float radius = (UnitStats != null) ? UnitStats.AggroRadius : TriggerDistance;
        UnityEngine.Collider closest = GetClosestCollider(radius, targetMask);
        if (closest != null)
        {
            // Assigning through the overridden setter also updates aggro and indicators, and
            // copying into m_targetting keeps the manual target source in agreement.
            Target = closest.gameObject;
            if (m_targetting != null)
                m_targetting.Target = Target;
        }

        Trigger();
    }

    private void DoAttack()
    {
        // Nothing happens when no battle is active, the unit is destroyed, or an active ability is
        // running; the callback is not invoked either.
        if (BattleManager.instance == null ||
            BattleManager.instance.isBattleActive == false ||
            ((Destroyable && Destroyable.destroyed) || (UnitStats && UnitStats.isExecutingActiveAbility)))
            return;

        // Targets are expected to carry a DestroyableObject; a destroyed one is dropped so the
        // unit does not turn toward a corpse.
        if (Target != null && Target.GetComponent<DestroyableObject>().destroyed)
            Target = null;

        LookAtTarget();

        // Manual mode uses a single attack on mobile controls or when force attack is enabled, and
        // a combo otherwise; auto attack always uses a combo.
        if (AutoAttack == false)
        {
            if (GameUtil.IsUsingMobileControls())
            {
                DoSingleAttack();
            }
            else if (SwapHero.instance != null && SwapHero.instance.isForceAttackEnabled())
            {
                DoSingleAttack();
            }
            else
            {
                DoComboAttack();
            }
        }
        else
        {
            DoComboAttack();
        }

        if (OnAttackCallback != null)
            OnAttackCallback(Target);
    }

    private float GetUnitAttackSpeed()
    {
        // Used as Animator.speed: AttackSpeed 1.5 plays attacks at 1.5 times speed, while a zero
        // value or missing stats give 1 so the animation never freezes.
        float attackSpeed = 0.0F;
        if (UnitStats != null)
            attackSpeed = UnitStats.AttackSpeed;
        if (attackSpeed == 0.0F)
            attackSpeed = 1F;

        return attackSpeed;
    }

    /// <summary>
    /// Refreshes the target from Targetting and locks it, then plays the first attack state, or
    /// fires AttackTrigger when a combat state is already running so the Animator can chain the
    /// next swing.
    /// </summary>
    private void DoSingleAttack()
    {
        if (Anim == null || AttackAnimation.Count == 0)
            return;

        UpdateTargetFromTargetting();

        TargettingLock();

        Anim.speed = GetUnitAttackSpeed();
        if (!IsAttacking())
        {
            Anim.Play(AttackAnimation[0]);
        }
        else
        {
            Anim.SetTrigger("AttackTrigger");
        }
    }

    private void DoComboAttack()
    {
        if (Anim == null || AttackAnimation.Count == 0)
            return;

        Anim.speed = GetUnitAttackSpeed();
        // AttackCount tells the Animator how many combo steps exist; a combo already in progress
        // is left to run without being restarted.
        Anim.SetInteger("AttackCount", AttackAnimation.Count);

        if (!IsAttacking())
        {
            Anim.Play(AttackAnimation[0]);
        }
    }

    private void LookAtTarget()
    {
        if (disableRotations)
            return;

        if (Target != null)
        {
            // The unit's own height is used so it turns only around the vertical axis: a unit at y
            // 0 facing a target at (3, 5, 4) looks at (3, 0, 4).
            UnityEngine.Vector3 offset = new UnityEngine.Vector3(Target.transform.position.x,
                transform.position.y, Target.transform.position.z);
            transform.LookAt(offset);
        }
    }

    protected override bool CanTrigger()
    {
        // Automatic attacks are refused while the unit is already attacking, rolling or knocked
        // down, as well as when AutoAttack is off.
        if (AutoAttack == false || IsAttacking() || IsRolling() || IsKnockedDown())
            return false;

        if (Destroyable != null && Destroyable.destroyed)
            return false;

        // A destroyed target is cleared here, which also releases its indicators through the
        // setter.
        if (Target != null && Target.GetComponent<DestroyableObject>().destroyed)
        {
            Target = null;
            return false;
        }

        if (Target == null)
            return false;

        bool rotationDiffers = false;
        // For non-stationary units, a target that differs from the last triggered one skips the
        // interval wait; stationary units always wait out the full interval.
        bool isTowerAttack = GetComponent<Stationary>() != null;
        if (isTowerAttack == false)
        {
            if (LastTriggeredTarget == null || LastTriggeredTarget != Target)
            {
                rotationDiffers = true;
            }
        }
        if (rotationDiffers == false && TimeSinceLastTrigger() < GetTriggerInterval())
        {
            return false;
        }

        bool passedCollisionCheck = true;
        if (skipSphereCheckBeforeAttacking == false)
        {
            // We only want this kind of check when the target could possibly be left behind if we didn't check it.
            passedCollisionCheck = SphereCheck(Target.GetComponent<UnityEngine.Collider>());
        }

        if (passedCollisionCheck == true)
        {
            // The attack starts only when the sphere check passes and the target is within the
            // trigger distance.
            if (IsInAttackRange() == true)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsAttacking()
    {
        // The tag is read from Animator layer 0; IsRolling and IsKnockedDown below test the tags
        // rolling and knockback in the same way.
        return Anim != null && Anim.GetCurrentAnimatorStateInfo(0).IsTag("combat");
    }

    private bool IsRolling()
    {
        return Anim != null && Anim.GetCurrentAnimatorStateInfo(0).IsTag("rolling");
    }

    private bool IsKnockedDown()
    {
        return Anim != null && Anim.GetCurrentAnimatorStateInfo(0).IsTag("knockback");
    }

    public bool IsInAttackRange()
    {
        // With no target this reports true, so WeaponHit and CanTrigger do not treat a missing
        // target as out of range.
        if (Target == null)
            return true;

        return InTriggerDistance;
    }

    private void TargetObjectDestroyed()
    {
        Target = null;
        DestroyTargetIndicator();
    }

    public override UnityEngine.GameObject Target
    {
        get
        {
            return base.Target;
        }

        set
        {
            // The previous target is kept so the indicators are only rebuilt when the target
            // actually changes.
            UnityEngine.GameObject previousTarget = base.Target;
            base.Target = value;

            if (base.Target != null)
            {
                // Aggro is raised once, and only when this unit is the hero currently selected in
                // SwapHero.
                if (Destroyable != null && Destroyable.aggroed == false)
                {
                    // Check if we're aggro'ing a player
                    if (SwapHero.instance != null && SwapHero.instance.currentHero == gameObject)
                        Destroyable.Aggro(base.Target, true);
                }

                if (m_allowTargetIndicator)
                {
                    // CreateTargetIndicator does nothing while an indicator exists, so the old one
                    // is released first on a new target.
                    if (base.Target != previousTarget)
                        DestroyTargetIndicator();

                    CreateTargetIndicator();
                }
            }
            else
            {
                DestroyTargetIndicator();
            }
        }
    }

    public void DamageEnemy()
    {
        // The PROJECTILE_PRE event is sent to this unit itself before any weapon fires, and it is
        // sent even for the two excluded names.
        GameEventData gameEventData = new GameEventData();
        gameEventData.sender = gameObject;
        gameEventData.receiver = gameObject;
        gameEventData.eventName = "PROJECTILE_PRE";
        GameEventUtil.SendGameObjectEvent(gameEventData);

        // Exact GameObject name matches skip facing the target and firing weapons.
        if (name != "EpicRockGuardian" 
            && name != "EventBossRockGuardian")
        {
            LookAtTarget();
            // damage our enemy
            foreach (Weapon weapon in m_weapons)
            {
                weapon.OnProjectileFire(true);
            }
        }
    }

    private void DoPostAnimationMeleeAttack(UnityEngine.GameObject target)
    {
        // Plays the melee hit sound only when the unit's item model resolves to a Melee weapon
        // type.
        ItemModel weaponItem = ItemUtil.GetItemModel(gameObject);
        if (weaponItem != null)
        {
            if (UnitItemUtil.GetWeaponType(weaponItem.name) == WeaponType.Melee)
            {
                // Play bash sound if target is within range
                MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.HitMelee);
            }
        }
    }

    private void UpdateTargetFromTargetting()
    {
        // A missing or destroyed DestroyableObject on this unit clears the target; auto-attack
        // units keep whatever target they were given.
        if (Destroyable == null || Destroyable.destroyed)
        {
            Target = null;
            return;
        }

        if (AutoAttack)
            return;

        if (Target != null)
        {
            DestroyableObject destroyableObject = Target.GetComponent<DestroyableObject>();
            // A target destroyed less than 0.5 seconds ago is kept: one destroyed 0.3 s ago stays,
            // one destroyed 0.6 s ago is replaced by Targetting's target.
            if (destroyableObject.destroyed && destroyableObject.TimeSinceDestroyed < 0.5f)
            {
                return;
            }
        }

        if (m_targetting == null && gameObject.layer == 16)
            m_targetting = GameObjectUtil.GetOrCreateComponent<Targetting>(gameObject);

        if (m_targetting != null)
            Target = m_targetting.Target;
    }

    public bool AllowTargetIndicator
    {
        get
        {
            return m_allowTargetIndicator;
        }
        set
        {
            // Turning this on immediately creates indicators for the current target, and turning
            // it off releases them.
            m_allowTargetIndicator = value;
            if (m_allowTargetIndicator)
                CreateTargetIndicator();
            else
                DestroyTargetIndicator();
        }
    }

    private void CreateTargetIndicator()
    {
        // Create normal target indicator
        if (m_allowTargetIndicator && m_targetIndicator == null && Target != null)
        {
            // The indicator comes from the object pool and is parented to the target so it follows
            // it; DestroyTargetIndicator returns it to the pool.
            m_targetIndicator = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get("gui/widgets/TargetingCircle");
            m_targetIndicator.name = "TargetIndicator";
            m_targetIndicator.transform.SetParent(Target.transform);
            m_targetIndicator.transform.rotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(-270, 0, 0));
            m_targetIndicator.transform.position = Target.transform.position;
            m_targetIndicator.transform.localScale = new UnityEngine.Vector3(1.25f, 1.25f, 1.25f);
            UnityEngine.RectTransform targetIndicator = (UnityEngine.RectTransform)m_targetIndicator.transform;
            DestroyableObject destroyableObject = GameObjectUtil.GetComponent<DestroyableObject>(Target, false);
            // The indicator sits just above the health bar: healthBarVerticalOffset 2 gives a
            // height of 2.1, and no DestroyableObject gives 0.1.
            float height = destroyableObject != null ? destroyableObject.healthBarVerticalOffset + 0.1f : 0.1f;
            UnityEngine.Vector3 anchoredPosition = targetIndicator.anchoredPosition;
            anchoredPosition.y = height;
            targetIndicator.anchoredPosition = anchoredPosition;
            UnitStats unitStats = GameObjectUtil.GetComponent<UnitStats>(Target, false);
            float size = unitStats != null ? unitStats.UnitSize : 1f;
            UnityEngine.Vector2 sizeDelta = targetIndicator.sizeDelta;
            // Its size is twice the target's UnitSize, so UnitSize 1.5 gives a 3 by 3 indicator;
            // it starts at scale 1.25 and tweens down to 1 over 0.25 s.
            sizeDelta.x = sizeDelta.y = 2f * size;
            targetIndicator.sizeDelta = sizeDelta;
            LeanTween.scale(m_targetIndicator, UnityEngine.Vector3.one, 0.25f);
        }

        // Create primary target indicator
        if (m_primaryTargetIndicator == null && Target != null &&
            m_targetting != null && m_targetting.PlayerSelectedTarget != null &&
            m_targetting.PlayerSelectedTarget == Target)
        {
            m_primaryTargetIndicator = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get("gui/widgets/WebTargetingCircle");
            m_primaryTargetIndicator.name = "PrimaryTargetIndicator";
            m_primaryTargetIndicator.transform.SetParent(Target.transform);
            m_primaryTargetIndicator.transform.position = Target.transform.position + new UnityEngine.Vector3(0, 0.1f, 0);
        }
    }

    private void DestroyTargetIndicator()
    {
        // Destroy normal target indicator
        if (m_targetIndicator != null)
        {
            // The fields are set to null after release so CreateTargetIndicator can take new
            // objects, and a second call does nothing.
            MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(m_targetIndicator);
            m_targetIndicator = null;
        }

        // Destory primary target indicator
        if (m_primaryTargetIndicator != null)
        {
            MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(m_primaryTargetIndicator);
            m_primaryTargetIndicator = null;
        }
    }

    public void CreateUnitIndicator()
    {
        // Created at most once, and never on devices QualitySettingsUtil reports as low end.
        if ((m_unitIndicator == null) && !QualitySettingsUtil.IsLowEndDevice())
        {
            m_unitIndicator = UnitIndicator.CreateIndicator(gameObject);
        }
    }

    protected override void DoUpdate()
    {
        UpdateTargetFromTargetting();

        // Make sure melee weapons are deactivated after the attack animation is over or the player might be swung by
        // enemy melee attacks if using indicators
        if ((m_weapons != null) && (m_weapons.Count > 0))
        {
            Weapon meleeWeapon = m_weapons[0]; // Should always be first in list
            // A melee weapon left active after the combat state ends is deactivated, so it cannot
            // keep dealing hits outside an attack.
            if ((meleeWeapon != null) && meleeWeapon.Activated && !IsAttacking())
            {
                meleeWeapon.Deactivate();
            }
        }
    }

    public override float TriggerDistance
    {
        get
        {
            float triggerDistance;
            if (Target != null)
            {
                // There are cases in content (and maybe in code?) where we want to reference target outline
                // instead of target center. I'm going along with this because of instant actions etc.
                if (DistanceUtil.CalculateRelativeAttackRange(gameObject, Target, 1f, 1f, out triggerDistance))
                {
                    // Agent should move to the outer bounds of the target.
                }
                else
                {
                    Debug.LogError("Unable to calculate relative attack range.");
                }
            }
            else if (UnitStats != null)
            {
                // Unit fallback.
                triggerDistance = UnitStats.AttackRange;
            }
            else
            {
                // Backup fallback.
                triggerDistance = 1;
                Debug.LogError("UnitStats is null. Bad stuff will happen");
            }

            return triggerDistance;
        }
    }

    void ProvisioningUpdate(EquipmentSlot equipmentSlot,
                            UnityEngine.GameObject equipment,
                            bool attached)
    {
        Weapon weapon = null;
        weapon = equipment != null ? equipment.GetComponent<Weapon>() : weapon;

        // Only Weapon-slot equipment carrying a Weapon component is tracked, so the hit callback
        // is hooked on attach and unhooked on detach.
        if ((equipmentSlot == EquipmentSlot.Weapon) && (weapon != null))
        {
            if (attached)
            {
                m_weapons.Add(weapon);
                weapon.HitCallback += WeaponHit;
            }
            else
            {
                weapon.HitCallback -= WeaponHit;
                m_weapons.Remove(weapon);
            }
        }
    }

    private void WeaponHit(Weapon weapon, DamageResult damageResult)
    {
        // Misses, missing data and defenders without UnitStats produce no events.
        if (weapon == null || damageResult == null || damageResult.isHit == false)
            return;

        UnitStats defenderUnitStats = damageResult.GetDefenderStatsComponent();
        if (defenderUnitStats == null)
            return;

        // Send weapon hit event
        var gameEventData = new GameEventData();
        gameEventData.sender = gameObject;
        gameEventData.receiver = gameObject;
        gameEventData.eventName = "WEAPON_HIT_UNIT";
        GameEventUtil.SendGameObjectEvent(gameEventData);

        if (damageResult.isKilled == false)
        {
            if (ApplyWeaponHitEffectsCallback != null)
                ApplyWeaponHitEffectsCallback(damageResult.defender);

            // Non-lethal hits run the hit-effects callback and push the defender with this unit's
            // AttackForce.
            Impact.ResolveImpactForce(gameObject, damageResult.defender,
                UnitStats.AttackForce);
        }
        else
        {
            // A kill of a non-minion also sends WEAPON_KILLED_HERO before the general
            // WEAPON_KILLED_UNIT; the target is then cleared and the method returns before the
            // sound step.
            if (UnitUtil.IsMinion(damageResult.defender) == false)
            {
                gameEventData = new GameEventData();
                gameEventData.sender = gameObject;
                gameEventData.receiver = gameObject;
                gameEventData.eventName = "WEAPON_KILLED_HERO";
                GameEventUtil.SendGameObjectEvent(gameEventData);
            }

            gameEventData = new GameEventData();
            gameEventData.sender = gameObject;
            gameEventData.receiver = gameObject;
            gameEventData.eventName = "WEAPON_KILLED_UNIT";
            GameEventUtil.SendGameObjectEvent(gameEventData);

            TargetObjectDestroyed();

            return;
        }

        // A unit with no target adopts the defender it just hit.
        if (Target == null)
            Target = damageResult.defender;

        // Only play the attack sound if the target being hit is our target
        if (Target != null && IsInAttackRange() == true)
        {
            DoPostAnimationMeleeAttack(Target);
        }
    }

	public void ShowWeaponTrail()
    {
        LookAtTarget();

        DestroyableObject destroyable = GetComponent<DestroyableObject>();
        Weapon weapon = GetComponentInChildren<Weapon>();
        // Only the first Weapon found in children is activated, and only while the unit is alive
        // and in a combat-tagged state.
        if (weapon != null && destroyable != null && destroyable.destroyed == false && IsAttacking())
            weapon.Activate();
    }

    public void HideWeaponTrail()
    {
        Weapon weapon = GetComponentInChildren<Weapon>();
        if (weapon != null)
            weapon.Deactivate();
    }

    public void Cancel()
    {
        HideWeaponTrail();

        if (Anim != null)
        {
            // Clearing AttackTrigger and setting AttackCount to 0 stops the Animator from chaining
            // further attack steps.
            Anim.ResetTrigger("AttackTrigger");
            Anim.SetInteger("AttackCount", 0);
        }
    }

    private void TargettingLock()
    {
        // Locking keeps Targetting on the current target while a single attack plays.
        if (m_targetting != null)
            m_targetting.LockTarget();
    }
}
