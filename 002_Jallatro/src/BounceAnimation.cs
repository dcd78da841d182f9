/*
 * Makes the attached Image pulse by tweening a value from startScale to endScale and back without
 * end, and applying it as a uniform local scale on each step. The tween starts once in Start and
 * is cancelled on destroy. While the component is disabled the tween keeps running, but the scale
 * is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scales the attached image back and forth in a looping bounce.
/// </summary>
public class BounceAnimation : MonoBehaviour
{
    private Image m_image;
    private LTDescr m_bounceTween;

    public float startScale = 1f;
    public float endScale = 1.2f;
    public float time = 0.5f;

    void Start()
    {
        m_image = GetComponent<Image>();
        m_bounceTween = null;
        StartBounceAnimation();
    }

    void OnDestroy()
    {
        StopBounceAnimation();
    }

    private void StartBounceAnimation()
    {
        if (m_bounceTween == null)
        {
            // Estimated time makes the pulse run on real time, so it keeps moving when the game's
            // time scale is zero.
            m_bounceTween = LeanTween.value(gameObject, UpdateBounceAnimation, startScale, endScale, time)
                .setEase(LeanTweenType.easeOutBack)
                .setLoopType(LeanTweenType.pingPong)
                .setUseEstimatedTime(true);
        }
    }

    private void UpdateBounceAnimation(float tweenValue)
    {
        if (enabled && m_image != null)
        {
            RectTransform rect = (RectTransform)m_image.transform;
            rect.localScale = Vector3.one * tweenValue;
        }
    }

    private void StopBounceAnimation()
    {
        if (m_bounceTween != null)
        {
            m_bounceTween.cancel();
            m_bounceTween = null;
        }
    }
}
