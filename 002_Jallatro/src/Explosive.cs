/*
 * Pooled explosion that grows a trigger sphere and its visual over a set time and resolves damage,
 * effects and knockback on each valid target it touches. A spawner calls InitExplosion with the
 * damage data, then StartExplosion, which enables the collider and visual. For Nova and Detonate
 * types it also tweens the radius from a start size up to blastRadius. Hits arrive through
 * ExplosionHitTarget, which picks a damage path by type and then records the target so it is not
 * hit twice. Once blastDuration has passed, Update calls EndExplosion, which restores sizes,
 * clears per-use state and hands the object back to the pool.
 */
using UnityEngine;
using System.Collections;
using Jallatro.Constants;
using Jallatro.Utils;

public class Explosive : MonoBehaviour, IObjectPoolable
{
	/// <summary>
	/// Nova and Detonate explosions begin at these radii and tween up to blastRadius; Normal jumps
	/// straight to blastRadius.
	/// </summary>
	private const float NOVA_START_RADIUS = 3f;
	private const float DETONATE_START_RADIUS = 3f;
	/// <summary>
	/// Seconds the object stays out of the pool after EndExplosion stops its emitters.
	/// </summary>
	private const float RELEASE_TO_POOL_DELAY = 2f;

	public ExplosiveType explosiveType;
	public SphereCollider explosiveCollider;
	public GameObject explosiveVisualizer;
	public GameObject gameplayEffect;
	public GameObject detonateEffect;
	[Tooltip("Positive for knockback, negative for pull.")]
	public float impactForce;
	[Tooltip("If the explosion impact can cause knockdowns.")]
	public bool allowKnockdown;
	[Tooltip("If knockdown is allowed, the impact force required to cause a knockdown.")]
	public float knockdownThreshold;
	[Tooltip("If the explosion causes a screen shake.")]
	public bool screenShake;

	public float blastDuration = 1f; // how long the explosive will last
	public float blastRadius = 3f; // base size of the explosive collider and visualizer

	DamageInfo m_damageInfo;
	float m_maxDamage;
	int m_abilityLevel;
	/// <summary>
	/// Prefab collider radius and visualizer scale, captured in Awake and restored in EndExplosion
	/// so a reused instance starts from its authored size.
	/// </summary>
	float m_originalColliderRadius;
	Vector3 m_originalVisualizerScale;
	/// <summary>
	/// Pending radius written by SetColliderRadius; the flag tells FixedUpdate to copy it onto the
	/// collider once.
	/// </summary>
	float m_colliderRadius;
	bool m_updateColliderRadius;
	string m_detonateEffectId;

    float m_timeElapsed;
	bool m_explosionStarted;
	bool m_ObjectPoolInitialized;

	/// <summary>
	/// Targets already resolved during the current blast; cleared in EndExplosion.
	/// </summary>
	System.Collections.Generic.List<GameObject> m_objectsToIgnore = new System.Collections.Generic.List<GameObject>();

	void Awake ()
	{
		gameObject.tag = "Explosive";

		if (explosiveCollider != null) {
			m_originalColliderRadius = explosiveCollider.radius;
		} else {
			Debug.LogWarning (gameObject.name + ": explosive has no collider.");
		}

		if (explosiveVisualizer != null) {
			m_originalVisualizerScale = explosiveVisualizer.transform.localScale;
		}

		// The detonate effect's modifier ID is cached so ApplyDetonateDamage can find matching
		// modifiers on a target; without the component the ID stays null and detonation skips that
		// lookup.
		if (detonateEffect != null) {
			ComplexUnitStatsModifier detonateMod = detonateEffect.GetComponent<ComplexUnitStatsModifier> ();
			if (detonateMod == null) {
				Debug.LogWarning (gameObject.name + ": detonate effect has not ComplexUnitStatsModifier component.");
			} else {
				m_detonateEffectId = detonateMod.ID;
			}
		}
	}

	/// <summary>
	/// Marks pool setup done at the end of the current frame; StartExplosionCoroutine waits a frame
	/// if this has not happened yet. RequestObjectPoolInit only starts it while the object is
	/// active in the hierarchy.
	/// </summary>
	IEnumerator ObjectPoolAwake() {
		yield return new WaitForEndOfFrame ();

		m_ObjectPoolInitialized = true;
	}

	public void RequestObjectPoolInit () {
		if (gameObject.activeInHierarchy) {
			StartCoroutine (ObjectPoolAwake ());
		}
	}

	public bool ObjectPoolInitComplete () {
		return m_ObjectPoolInitialized;
	}

	/// <summary>
	/// Lifetime counting starts only after StartExplosionCoroutine sets m_explosionStarted, so an
	/// idle pooled instance never ends itself.
	/// </summary>
	void Update () {

        if (!m_explosionStarted) {
			return;
		}

		m_timeElapsed += Time.deltaTime;

		if (m_timeElapsed >= blastDuration) {
			EndExplosion ();
		}
	}

	/// <summary>
	/// Radius changes are queued and applied here, in the physics step; several calls within one
	/// frame leave only the last radius.
	/// </summary>
	void FixedUpdate () {

		if (m_updateColliderRadius && explosiveCollider != null) {
			explosiveCollider.radius = m_colliderRadius;
			m_updateColliderRadius = false;
		}
	}

	/// <summary>
	/// Must run before StartExplosion: the stored info and damage feed every hit, and a null info
	/// makes IsTargetValid reject all targets. Every explosion is flagged ranged; Detonate is also
	/// flagged as a detonation.
	/// </summary>
	public void InitExplosion (DamageInfo info, float maxDamage, int abilityLevel) {
		m_damageInfo = info;
		m_maxDamage = maxDamage;
		m_abilityLevel = abilityLevel;

		m_damageInfo.isRanged = true;
		if (explosiveType == ExplosiveType.Detonate) {
			m_damageInfo.isDetonation = true;
		}
	}

	public void StartExplosion () {
		StartCoroutine (StartExplosionCoroutine ());
	}

	/// <summary>
	/// If pool setup has not completed, this waits one end of frame and then carries on either way;
	/// a null damage info only logs a warning, and the visuals still run.
	/// </summary>
	public IEnumerator StartExplosionCoroutine () {

		if (!m_ObjectPoolInitialized) {
			yield return new WaitForEndOfFrame ();
		}

		if (m_damageInfo == null) {
			Debug.LogWarning (gameObject.name + ": explosion damage info is null.");
		}

		if (explosiveCollider != null) {
			explosiveCollider.enabled = true;
		}

		if (explosiveVisualizer != null) {
			explosiveVisualizer.SetActive (true);
		}

		if (screenShake) {
			Jallatro.Utils.PlayMakerUtil.SendGlobalEvent ("EXPLOSION");
		}

		switch (explosiveType) {
		case ExplosiveType.Normal:
			SetColliderRadius (blastRadius);
			SetVisualizerScale (blastRadius);
			break;

		case ExplosiveType.Nova:
			SetColliderRadius (NOVA_START_RADIUS);
			SetVisualizerScale (NOVA_START_RADIUS);
			// The tween calls UpdateExplosionNova from 3 up to blastRadius over blastDuration, the
			// same span Update allows. With blastRadius 6 the radius is 5.25 halfway through,
			// since ease-out quad covers 75% of the distance by then.
			LeanTween.value (gameObject, UpdateExplosionNova, NOVA_START_RADIUS, blastRadius, blastDuration)
				.setEase (LeanTweenType.easeOutQuad);
			break;

		case ExplosiveType.Detonate:
			SetColliderRadius (DETONATE_START_RADIUS);
			SetVisualizerScale (DETONATE_START_RADIUS);
			LeanTween.value (gameObject, UpdateExplosionDetonate, DETONATE_START_RADIUS, blastRadius, blastDuration);
			break;

		default:
			Debug.LogWarning (gameObject.name + ": unable to start explosion, unsupported explosion type.");
			break;
		}

        m_explosionStarted = true;
	}

	void UpdateExplosionNova (float radius) {
		SetColliderRadius (radius);
		SetVisualizerScale (radius);
	}

	void UpdateExplosionDetonate (float radius) {
		SetColliderRadius (radius);
		SetVisualizerScale (radius);
	}

	/// <summary>
	/// Returns the instance to its unused state: the radius reset is queued for the next
	/// FixedUpdate while the collider is disabled at once. Clearing m_ObjectPoolInitialized means
	/// the next use goes through pool init again. Tweens are cancelled so a running radius tween
	/// cannot resize the object after the reset.
	/// </summary>
	void EndExplosion () {
		if (explosiveCollider != null) {
			SetColliderRadius (m_originalColliderRadius);
			explosiveCollider.enabled = false;
		}

		if (explosiveVisualizer != null) {
			explosiveVisualizer.transform.localScale = m_originalVisualizerScale;
			explosiveVisualizer.SetActive (false);
		}

		m_damageInfo = null;
		m_maxDamage = 0f;
		m_abilityLevel = 0;

        m_timeElapsed = 0f;
		m_explosionStarted = false;
		m_ObjectPoolInitialized = false;

		m_objectsToIgnore.Clear ();

		LeanTween.cancel (gameObject);
		ParticleSystemUtil.StopEmitters (gameObject);
		MonoBehaviourSingleton<ObjectPoolManager>.instance.Release (gameObject, RELEASE_TO_POOL_DELAY);
	}

	/// <summary>
	/// Normal and Nova scale damage by distance and attach gameplayEffect; Detonate deals full
	/// damage and attaches no effect. The target is added to the ignore list even when every step
	/// rejected it, so later overlaps with that object during this blast do nothing.
	/// </summary>
	public void ExplosionHitTarget (GameObject target) {
		switch (explosiveType) {
		case ExplosiveType.Normal:
		case ExplosiveType.Nova:
			ApplyDistanceDamage (target);
			ApplyEffects (target);
			ApplyImpact (target);
			break;

		case ExplosiveType.Detonate:
			ApplyDetonateDamage (target);
			ApplyImpact (target);
			break;

		default:
			Debug.LogWarning (gameObject.name + ": resolve explosion on target, unsupported explosion type.");
			break;
		}

		IgnoreGameObject (target);
	}

	/// <summary>
	/// Damage falls off linearly from the centre. Example: blastRadius 3, target 1.5 away and
	/// m_maxDamage 40 give factor 0.5, normal 0.5 and damage 20. A target 4 away gives normal
	/// -0.33, which is clamped to 0, so no attack is sent. A negative m_maxDamage skips falloff and
	/// applies in full.
	/// </summary>
	void ApplyDistanceDamage (GameObject target) {
		if (!IsTargetValid (target)) {
			return;
		}

		float damageNormal;
		if (m_maxDamage < 0f) {
			damageNormal = 1f;
		} else {
			damageNormal = 1f - GetTargetDistanceFactor (target);
		}
		damageNormal = Mathf.Clamp (damageNormal, 0f, 1f);

		float damage = m_maxDamage * damageNormal;

		DestroyableObject destroyableObject = target.GetComponent<DestroyableObject> ();
		if (destroyableObject != null && m_damageInfo != null && !Mathf.Approximately(damage, 0f)) {
			// rawDamage is set only for this call and zeroed afterwards, since the same damage
			// info is used for every target.
			m_damageInfo.rawDamage = damage;
			destroyableObject.Attacked (m_damageInfo);
			m_damageInfo.rawDamage = 0f;
		}
	}

	/// <summary>
	/// When a detonate effect with an ID is configured, only targets carrying at least one modifier
	/// with that ID are hit: those modifiers are detached and full m_maxDamage is dealt with no
	/// falloff. Without a configured effect or ID, every valid target takes full damage.
	/// </summary>
	void ApplyDetonateDamage (GameObject target) {
		if (!IsTargetValid (target)) {
			return;
		}

		if (detonateEffect != null && !string.IsNullOrEmpty(m_detonateEffectId)) {
			UnitStats unitStats = target.GetComponent<UnitStats> ();
			if (unitStats == null) {
				return;
			}

			System.Collections.Generic.List<ComplexUnitStatsModifier> detonateModList = unitStats.GetModifiersWithID(m_detonateEffectId);
			if (detonateModList.Count == 0) {
				return;
			}

			foreach (ComplexUnitStatsModifier detonateMod in detonateModList) {
				detonateMod.Detach ();
			}
		}

		DestroyableObject destroyableObject = target.GetComponent<DestroyableObject> ();
		if (destroyableObject != null && m_damageInfo != null) {
			m_damageInfo.rawDamage = m_maxDamage;
			destroyableObject.Attacked (m_damageInfo);
			m_damageInfo.rawDamage = 0f;
		}
	}

	public void ApplyEffects (GameObject target) {
		if (!IsTargetValid (target)) {
			return;
		}

		if (gameplayEffect != null && m_damageInfo != null && m_damageInfo.attacker != null) {
			// The modifier name joins attacker and explosive names, e.g. "[Archer] FireBomb"; no
			// effect is attached when there is no attacker.
			string modifierName = "[" + m_damageInfo.attacker.name + "] " + gameObject.name;
			EffectUtil.AttachEffect (m_damageInfo.attacker, target, gameplayEffect, modifierName, m_abilityLevel);
		}
	}

	void ApplyImpact (GameObject target) {
		if (!IsTargetValid (target)) {
			return;
		}

		// Force, blast radius and knockdown settings go to the shared impact resolver unchanged.
		Impact.ResolveImpactForce (gameObject, target, impactForce, true, blastRadius, allowKnockdown, knockdownThreshold);
	}

	public void IgnoreGameObject (GameObject targetToIgnore) {
		if (!m_objectsToIgnore.Contains (targetToIgnore)) {
			m_objectsToIgnore.Add (targetToIgnore);
		}
	}

	void SetColliderRadius (float radius) {
		if (explosiveCollider != null) {
			m_colliderRadius = radius;
			m_updateColliderRadius = true;
		}
	}

	/// <summary>
	/// The radius multiplies the authored scale: an original scale of (1, 0.5, 1) with radius 3
	/// becomes (3, 1.5, 3).
	/// </summary>
	void SetVisualizerScale (float radius) {
		if (explosiveVisualizer != null) {
			float scaleX = radius * m_originalVisualizerScale.x;
			float scaleY = radius * m_originalVisualizerScale.y;
			float scaleZ = radius * m_originalVisualizerScale.z;
			explosiveVisualizer.transform.localScale = new Vector3 (scaleX, scaleY, scaleZ);
		}
	}

	/// <summary>
	/// Distance divided by blastRadius: 0 at the centre, 1 at the edge, above 1 outside.
	/// </summary>
	float GetTargetDistanceFactor (GameObject target) {
		float distance = Vector3.Distance (transform.position, target.transform.position);
		return distance / blastRadius;
	}

	/// <summary>
	/// Checks in order: null target or missing info, already hit, outside the attacker's target
	/// layer mask, then no DestroyableObject or one already destroyed.
	/// </summary>
	bool IsTargetValid (GameObject target) {
		if (target == null || m_damageInfo == null) {
			return false;
		}

		if (m_objectsToIgnore.Contains (target)) {
			return false;
		}

		if (!LayerUtil.IsInLayerMask (target, m_damageInfo.attackerTargetMask)) {
			return false;
		}

		DestroyableObject destroyableObject = target.GetComponent<DestroyableObject> ();
		if (destroyableObject == null || destroyableObject.destroyed) {
			return false;
		}

		return true;
	}
}
