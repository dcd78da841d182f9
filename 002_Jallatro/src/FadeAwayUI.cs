/*
 * Fades or shrinks a UI element after a delay, or does both, and can then destroy it. Awake starts
 * one linear LeanTween from 1 to 0. DoTween applies each value to the CanvasGroup alpha, the
 * uniform scale or both, and OnTweenComplete does the destroy.
 */
using UnityEngine;

[RequireComponent (typeof(CanvasGroup))]
public class FadeAwayUI : MonoBehaviour
{
    CanvasGroup m_canvasGroup;
    RectTransform m_rectTransform;
    public float delayFade = 3.0f;
    public float secondsFade = 1.0f;
    public bool destroyAfter = true;
    public bool alphaOut = true;
    public bool resizeOut = false;

    void Awake()
    {
        m_canvasGroup = this.GetComponent<CanvasGroup>();
        m_rectTransform = (RectTransform)this.transform;

        // delayFade and secondsFade are read only once, here, so changing them later has no
        // effect. With the defaults, fading starts at 3 s, alpha is 0.5 at 3.5 s and reaches 0 at
        // 4 s.
        LeanTween.value(this.gameObject, this.DoTween, 1.0f, 0f, this.secondsFade)
            .setDelay(this.delayFade)
            .setEase(LeanTweenType.linear)
            .setUseEstimatedTime(true)
            .setOnComplete(this.OnTweenComplete)
            ;
    }

    void DoTween(float alpha)
    {
        if (alphaOut)
        {
            m_canvasGroup.alpha = alpha;
        }
        if (resizeOut)
        {
            m_rectTransform.localScale = new Vector3(alpha, alpha, alpha);
        }
    }

    void OnTweenComplete()
    {
        if (destroyAfter)
        {
            Destroy(gameObject);
        }
    }
}
