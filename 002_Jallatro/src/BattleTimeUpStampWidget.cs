/*
 * Punches the banner up to 1.3×1.5 scale over 0.4s and settles it back to normal in 0.2s. It then
 * waits 2s in a coroutine, destroys itself and invokes the caller's callback.
 */
using System;
using System.Collections;
using UnityEngine;

public class BattleTimeUpStampWidget : MonoBehaviour
{
	private const float SCALE_UP_TIME = 0.4f;
	private const float SCALE_DOWN_TIME = 0.2f;
	private const float WAIT_DELAY = 2f;
	public GameObject topText;
	private Callback m_animCompleteCallback;

	public void Populate(Callback onAnimCompleteCallback)
	{
		m_animCompleteCallback = onAnimCompleteCallback;
		LeanTween.scale(topText, new Vector3(1.3f, 1.5f, 1f), SCALE_UP_TIME).setEase(LeanTweenType.easeOutExpo).setOnComplete((Action)ScaleDownTop);
	}

	private void ScaleDownTop()
	{
		LeanTween.scale(topText, Vector3.one, SCALE_DOWN_TIME).setEase(LeanTweenType.easeOutExpo).setOnComplete((Action)TriggerCloseWidget);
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
