/*
 * Pops both texts to 1.3× scale over 0.2s while spreading them 20 units apart, top up and bottom
 * down. It then shrinks them back and returns them to their places. Only the bottom text's
 * scale-down completion starts the 0.7s coroutine wait, which ends by destroying the widget and
 * invoking the callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class BossAmbushStampWidget : MonoBehaviour
{
    private const float SCALE_UP_TIME = 0.2f;

    private const float SCALE_DOWN_TIME = 0.2f;

    private const float WAIT_DELAY = 0.7f;

    public GameObject topText;

    public GameObject bottomText;

    private Callback m_animCompleteCallback;

    public void Populate(Callback onAnimCompleteCallback)
    {
        m_animCompleteCallback = onAnimCompleteCallback;
        LeanTween.scale(topText, new Vector3(1.3f, 1.3f, 1f), SCALE_UP_TIME).setEase(LeanTweenType.easeOutSine).setOnComplete((Action)ScaleDownTop);
        LeanTween.moveLocalY(topText, topText.transform.localPosition.y + 20, 0.2f).setEase(LeanTweenType.easeOutSine);
        LeanTween.scale(bottomText, new Vector3(1.3f, 1.3f, 1f), SCALE_UP_TIME).setEase(LeanTweenType.easeOutSine).setOnComplete((Action)ScaleDownBottom);
        LeanTween.moveLocalY(bottomText, bottomText.transform.localPosition.y - 20, 0.2f).setEase(LeanTweenType.easeOutSine);
    }

    private void ScaleDownTop()
    {
        LeanTween.scale(topText, Vector3.one, SCALE_DOWN_TIME).setEase(LeanTweenType.easeInSine);
        // The offset uses the y at this moment. Both up-tweens last 0.2s, so this is the raised
        // position, and subtracting 20 brings the text back to where it started.
        LeanTween.moveLocalY(topText, topText.transform.localPosition.y - 20, 0.2f).setEase(LeanTweenType.easeInSine);
    }

    private void ScaleDownBottom()
    {
        LeanTween.scale(bottomText, Vector3.one, SCALE_DOWN_TIME).setEase(LeanTweenType.easeInSine).setOnComplete((Action)TriggerCloseWidget);
        // Mirror of the top text: the bottom was lowered by 20, so adding 20 restores it.
        LeanTween.moveLocalY(bottomText, bottomText.transform.localPosition.y + 20, 0.2f).setEase(LeanTweenType.easeInSine);
    }

    private void TriggerCloseWidget()
    {
        StartCoroutine(CloseWidget());
    }

    /// <summary>
    /// This is an iterator, so it runs only when passed to StartCoroutine, as TriggerCloseWidget
    /// does.
    /// </summary>
    public IEnumerator CloseWidget()
    {
        yield return new WaitForSeconds(WAIT_DELAY);
        Destroy(base.gameObject);
        if (m_animCompleteCallback != null)
        {
            m_animCompleteCallback();
        }
    }
}
