/*
 * Runs the chest-opening sequence of a reveal flow. On Start the chest hovers with its effects
 * hidden. PlayChestAnimation stores a completion callback, subscribes to the "REVEAL_CHEST_OPEN"
 * message and fires the Animator's open trigger. When the message arrives, the handler
 * unsubscribes, plays a sound, and schedules the glow and then either the burst effect or a short
 * wait. Both paths end in EndAnimation, which invokes the callback once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Jallatro;
using Jallatro.Constants;

public class RevealFlowChestContainer : MonoBehaviour
{
    public GameObject revealChest;
    public Animator chestAnimator;
    public GameObject treasureGlowEffect;
    public GameObject openChestEffect;
    public Image openChestImage;

    UnityAction m_onCompleteCallback;
    bool m_showOpenChestEffect;

    private void Start()
    {
        revealChest.SetActive(true);
        chestAnimator.Play("Hover");

        treasureGlowEffect.SetActive(false);
        openChestEffect.SetActive(false);
    }

    public void PlayChestAnimation(bool showOpenChestEffect, UnityAction callback)
    {
        m_onCompleteCallback = callback;
        m_showOpenChestEffect = showOpenChestEffect;

        // Each call adds a listener, and the handler removes it, so one message is handled per
        // call.
        Messenger.AddListener("REVEAL_CHEST_OPEN", OnRevealChestOpen);
        chestAnimator.SetTrigger("OpenChest");
    }

    private void OnRevealChestOpen()
    {
        if (Messenger.HasListener("REVEAL_CHEST_OPEN"))
        {
            Messenger.RemoveListener("REVEAL_CHEST_OPEN", OnRevealChestOpen);
        }

        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.GachaRevealChestSpin, false);

        if (m_showOpenChestEffect)
        {
            // With the burst effect the callback runs about 1.8 seconds after the message: a 0.4 s
            // wait, a 0.4 s widen, a 0.6 s stretch and a 0.4 s fade.
            StartCoroutine(ShowTreasureGlowEffect());
            StartCoroutine(ShowOpenChestEffect());
        }
        else
        {
            StartCoroutine(ShowTreasureGlowEffect());
            // Without the burst the callback runs 0.5 seconds after the message, at the same time
            // as the glow appears.
            StartCoroutine(WaitForAnimation());
        }
    }

    private IEnumerator ShowTreasureGlowEffect()
    {
        yield return new WaitForSeconds(0.5f);

        treasureGlowEffect.SetActive(true);
    }

    private IEnumerator WaitForAnimation()
    {
        yield return new WaitForSeconds(0.5f);

        EndAnimation();
    }

    private IEnumerator ShowOpenChestEffect()
    {
        yield return new WaitForSeconds(0.4f);

        openChestEffect.SetActive(true);
        // Widens the effect over 0.4 s. The second tween starts after a 0.4 s delay so that it
        // follows the first and stretches the effect tall before the fade.
        LeanTween.scale(openChestEffect, new Vector3(2.0f, 1.0f, 1.0f), 0.4f).setEase(LeanTweenType.easeInQuad);
        LeanTween.scale(openChestEffect, new Vector3(5.0f, 300.0f, 1.0f), 0.6f).setDelay(0.4f).setOnComplete(FadeOutOpenChestEffect);
    }

    private void FadeOutOpenChestEffect()
    {
        StartCoroutine(HideOpenChestEffect());
    }

    private IEnumerator HideOpenChestEffect()
    {
        // The fade runs over 0.4 s, and the wait below matches it so the object is deactivated
        // only after it is invisible.
        openChestImage.CrossFadeAlpha(0.0f, 0.4f, false);

        yield return new WaitForSeconds(0.4f);

        openChestEffect.SetActive(false);

        EndAnimation();
    }

    private void EndAnimation()
    {
        if (m_onCompleteCallback != null)
        {
            m_onCompleteCallback();
            // Clearing the callback ensures that it runs at most once per PlayChestAnimation.
            m_onCompleteCallback = null;
        }
    }
}
