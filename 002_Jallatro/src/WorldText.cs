/*
 * Floating UI label pinned over a world position or a followed object. Init places it over the
 * entry's target and schedules its pooled release after the entry's ttl. Follow then starts a
 * timed tween chain. Update projects the anchor through the main camera every frame and adds a
 * rising y offset once the fly-off begins. With a ttl of 2, the bounce lasts 0.4s, FlyOff starts
 * at 0.8s, FadeOut at 1.8s, and the pool reclaims the object at 2s.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Utils;

public class WorldText : MonoBehaviour
{
  private Vector3 m_initialScale;
  private Vector3 m_initialPosition;
  private GameObject m_followTarget = null;
  private bool m_yModifier = false;
  private float m_yStep = 0f;
  private Vector3 m_offset = Vector3.zero;
  private float m_ttl = 0f;
  private float m_bounceMagnitude = 0f;
  private float m_flyOffStartTime = 0f;
  private Text m_text;
  private Outline m_outline;
  private bool m_fadeout = false;
  private bool m_follow = false;
  private float m_fadeSpeed = 0f;

  private void Update()
  {
    if (m_yModifier)
    {
      if (m_fadeout)
      {
        float t = Time.time - m_flyOffStartTime;
        // Alpha falls linearly from 1 to 0 over one ttl measured from FadeOut, while the outline
        // drifts from black toward white.
        float alpha = Mathf.Lerp(1f, 0f, t / m_ttl);
        Color effectColor = Color32.Lerp(Color.black, Color.white, t / m_ttl);
        effectColor.a = alpha;
        Color textColor = m_text.color;
        textColor.a = alpha;
        m_text.color = textColor;
        m_outline.effectColor = Color32.Lerp(Color.black, effectColor, t / m_ttl);
      }

      // The label rises at 200/ttl units per second, e.g. 100 per second for a ttl of 2, so
      // shorter-lived labels climb faster.
      m_yStep += Time.deltaTime * 200f * (1f / m_ttl);
    }
    Vector3 newLoc = new Vector3(0, m_yStep, 0);
    RectTransform rectTransform = (RectTransform)transform;
    Camera cam = CameraUtil.GetMainCamera();
    Vector2 anchoredPos;
    if (m_followTarget != null)
    {
      anchoredPos = cam.WorldToScreenPoint(m_followTarget.transform.position);
      rectTransform.anchoredPosition = (Vector3)UIUtil.ScreenToRectLocation(anchoredPos) + newLoc + m_offset;
    }
    else
    {
      anchoredPos = cam.WorldToScreenPoint(m_initialPosition);
      rectTransform.anchoredPosition = (Vector3)UIUtil.ScreenToRectLocation(anchoredPos) + newLoc + m_offset;
    }
  }

  public void Init(WorldTextEntry entry)
  {
    m_initialScale = Vector3.one;
    gameObject.transform.localScale = m_initialScale;

    m_initialPosition = entry.target.transform.position;
    // The entry offset is multiplied by 120 before it is added in UI space.
    m_offset = entry.offset * 120f;

    RectTransform rectTransform = (RectTransform)transform;
    Camera cam = CameraUtil.GetMainCamera();
    Vector2 anchoredPos = cam.WorldToScreenPoint(m_initialPosition);
    rectTransform.anchoredPosition = (Vector3)UIUtil.ScreenToRectLocation(anchoredPos) + m_offset;

    m_ttl = entry.ttl;
    m_bounceMagnitude = entry.bounceMagnitude;
    m_follow = entry.follow;
    m_text = GetComponentInChildren<Text>();
    m_outline = GetComponentInChildren<Outline>();
    Color textColor = m_text.color;
    textColor.a = 1f;
    m_text.color = textColor;
    m_outline.effectColor = Color.black;

    // Per-instance state is reset here because the object pool reuses instances across Init calls.
    m_followTarget = null;
    m_yStep = 0f;
    m_flyOffStartTime = 0f;
    m_fadeout = false;
    m_fadeSpeed = 0f;
    m_yModifier = false;

    ObjectPoolManager.instance.Release(gameObject, m_ttl);  //remove at end of string of tweens
  }

  private void FlyOff()
  {
    m_yModifier = true;
    m_fadeSpeed = m_ttl / 2f;
    Invoke("FadeOut", m_fadeSpeed);
  }

  private void ScaleOriginal()
  {
    LeanTween.scale(gameObject, m_initialScale, m_ttl * 0.2f).setUseEstimatedTime(true);
  }

  public void Follow(GameObject go)
  {
    if (m_follow)
    {
      m_followTarget = go;
    }
    // Follow must come after Init, since it uses the ttl, bounce magnitude and follow flag that
    // Init stored.
    LeanTween.scale(gameObject, m_initialScale * m_bounceMagnitude, m_ttl * 0.2f).setUseEstimatedTime(true);
    LeanTween.delayedCall(gameObject, m_ttl * 0.2f, ScaleOriginal).setUseEstimatedTime(true);
    LeanTween.delayedCall(gameObject, m_ttl * 0.4f, FlyOff).setUseEstimatedTime(true);
  }

  private void FadeOut()
  {
    m_flyOffStartTime = Time.time;
    m_fadeout = true;
    LeanTween.scale(gameObject, Vector3.zero, m_ttl * 0.2f).setUseEstimatedTime(true);
  }
}
