/*
 * Makes its object unkillable while the component is present. Awake disables the DestroyableObject
 * and starts an invulnerability pulse; OnDestroy stops the pulse and re-enables it.
 */
using UnityEngine;
using Jallatro.Utils;

public class Invincible : MonoBehaviour
{
  float m_timeElapsed = 0.0f;
  float m_ttl = 0.0f;

  void Awake()
  {
    DestroyableObject destroyable = GameObjectUtil.GetComponent<DestroyableObject>(gameObject);
    if (destroyable != null) {
      destroyable.enabled = false;
    }
    ColorAnimate color = GameObjectUtil.GetOrCreateComponent<ColorAnimate>(gameObject);
    color.PulseInvulnerable();
  }

  void OnDestroy()
  {
    ColorAnimate color = GameObjectUtil.GetOrCreateComponent<ColorAnimate>(gameObject);
    color.StopAnimation(ColorAnimate.PRIORITY_INVULNERABLE);
    DestroyableObject destroyable = GameObjectUtil.GetComponent<DestroyableObject>(gameObject);
    if (destroyable != null) {
      destroyable.enabled = true;
    }
  }

  void Update()
  {
    m_timeElapsed += Time.deltaTime;
    // A duration of 0 keeps the component until something else removes it. SetDuration(2) removes
    // it once more than two seconds have passed.
    if ((m_ttl > 0) && (m_timeElapsed > m_ttl)) {
      Destroy(this);
    }
  }

  public void SetDuration(float duration) {
    m_ttl = duration;
  }
}
