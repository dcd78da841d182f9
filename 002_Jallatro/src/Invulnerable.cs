using UnityEngine;
using Jallatro.Utils;

/// <summary>
/// Implements an invulnerable state. 
/// Invulnerability can optionally last a set duration. 
/// </summary>
public class Invulnerable : MonoBehaviour {
  private float m_timeElapsed;
  private float m_ttl;

  /// <summary>
  /// Awake this instance and activate invulnerability.
  /// </summary>
  private void Awake() {
    DestroyableObject destroyable = GameObjectUtil.GetComponent<DestroyableObject>(gameObject, false);
    if(destroyable != null) {
      destroyable.isInvulnerable = true;
    }

    ColorAnimate colorAnimate = GameObjectUtil.GetOrCreateComponent<ColorAnimate>(gameObject);
    colorAnimate.PulseInvulnerable();
  }

  /// <summary>
  /// Destroy event. Clears invulnerability.
  /// </summary>
  private void OnDestroy() {
    ColorAnimate colorAnimate = GameObjectUtil.GetOrCreateComponent<ColorAnimate>(gameObject);
    colorAnimate.StopAnimation(100);

    DestroyableObject destroyable = GameObjectUtil.GetComponent<DestroyableObject>(gameObject, false);
    if(destroyable != null) {
      destroyable.isInvulnerable = false;
    }
  }

  /// <summary>
  /// Update this instance. Waits for duration to expire and destroys itself when it does.
  /// </summary>
  private void Update() {
    m_timeElapsed += Time.deltaTime;
    if(m_ttl > 0f && m_timeElapsed > m_ttl) {
      Destroy(this);
    }
  }

  /// <summary>
  /// Optionally sets duration for how long we should remain invulnerable.
  /// </summary>
  /// <param name="duration">Invulnerable duration in seconds.</param>
  public void SetDuration(float duration) {
    m_ttl = duration;
  }
}
