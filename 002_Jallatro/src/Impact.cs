using UnityEngine;

using Debug = UnityEngine.Debug;

/// <summary>
/// Implements moving objects around by applying an impact force. 
/// Used by melee attacks to push a struck target away and jump slams. 
/// </summary>
public class Impact : GameBehaviour {

  private const float IMPACT_THRESHOLD = 0.2f;

  private Vector3 m_impact;
  private bool m_hasImpact = false;

  // Lifecycle -------------------------------------------------------------------

  private void Start() {
    ResetImpact();
  }

  private void FixedUpdate() {
    if(!m_hasImpact) {
      return;
    }

    if(m_impact.magnitude <= IMPACT_THRESHOLD) {
      ResetImpact();
    }
    else {
      UpdateImpact(Time.fixedDeltaTime);
    }
  }

  // Private ---------------------------------------------------------------------

  /// <summary>
  /// Resets the impact action. Usually should be called at Start(), if Impact is reused.
  /// </summary>
	private void ResetImpact() {
    m_impact = Vector3.zero;
    m_hasImpact = false;
  }

  /// <summary>
  /// Updates the current impact.
  /// </summary>
  /// <param name="deltaTime">Delta time.</param>
  private void UpdateImpact(float deltaTime) {
    Vector3 impact = m_impact * deltaTime;
    impact.y = 0f;

    CharacterController controller = base.gameObject.GetComponent<CharacterController>();
    if(controller != null && controller.enabled) {
      controller.Move(impact);
    }
    else {
      base.transform.position += impact;
    }

    m_impact = Vector3.Lerp(m_impact, Vector3.zero, deltaTime * 5);
  }

  /// <summary>
  /// Applies the impact force to this object.
  /// </summary>
  /// <param name="impactVector">The vector to apply the impact to.</param>
  public Vector3 AddImpact(Vector3 impactVector) {
    // Dettermine mass.
    float mass = 0f;
    UnitStats stats = base.gameObject.GetComponent<UnitStats>();
    if(stats != null) {
      mass = stats.Mass;
    }
    if(Mathf.Approximately(mass, 0f)) {
      return Vector3.zero;
    }

    // Apply impact.
    Vector3 impact = impactVector / mass;
    impact.y = 0f;
    m_impact += impact;
    m_hasImpact = true;

    return impact;
  }

  // Static ----------------------------------------------------------------------

  /// <summary>
  /// Resolve the impact force between a source and target for an attack.
  /// This is applied in the direction away from the source.
  /// </summary>
  /// <param name="source">Source attacker.</param>
  /// <param name="target">Target being attacked.</param>
  /// <param name="impactForce">Impact force.</param>
  /// <param name="scaleImpactWithRadius">If set to <c>true</c> scale impact with distance from target.</param>
  /// <param name="impactRadius">Impact radius used to scale impact with distance.</param>
  /// <param name="allowKnockdown">If set to <c>true</c> allows for knockdown animation on heavy hit.</param>
  /// <param name="knockdownThreshold">Threshold on impact force at which to trigger knockdown animation.</param>
  public static void ResolveImpactForce(GameObject source, GameObject target, float impactForce, bool scaleImpactWithRadius = false, float impactRadius = 0f, bool allowKnockdown = false, float knockdownThreshold = 13f) {
    if(source == null || target == null || Mathf.Approximately(impactForce, 0f)) {
      return;
    }

    // Leave out destroyed targets.
    DestroyableObject destroyable = target.GetComponent<DestroyableObject>();
    if(destroyable == null || destroyable.destroyed) {
      return;
    }

    // Leave out invulnerable targets.
    Invulnerable invulnerable = target.GetComponent<Invulnerable>();
    if(invulnerable != null) {
      return;
    }

    // Calculate force.
    Impact impactScript = target.GetComponent<Impact>();    
    if(impactScript == null || !impactScript.enabled) {
      return;
    }
    
    float distMultiplier = 1f;
    if(scaleImpactWithRadius && impactRadius > 0f) {
      float distFraction = Vector3.Distance(source.transform.position, target.transform.position) / impactRadius;
      if(impactForce >= 0f) {
        distMultiplier = 1 - distFraction;
      }
      else {
        distMultiplier = distFraction;
      }
    }
    Vector3 direction = target.transform.position - source.transform.position;
    direction.y = 0f;
    Vector3 impactVector = direction.normalized * distMultiplier * impactForce;

    // Apply force.
    Vector3 impactResult = impactScript.AddImpact(impactVector);

    // Knockback effects.
    target.transform.LookAt(target.transform.position - impactResult);
    if(allowKnockdown && impactResult.magnitude >= knockdownThreshold) {
      Attack targetAttack = target.GetComponent<Attack>();
      if(targetAttack != null) {
        targetAttack.Cancel();
      }
      Animator targetAnimator = target.GetComponent<Animator>();
      if(targetAnimator != null) {
        targetAnimator.Play("Knockback");
      }
    }
  }
}
