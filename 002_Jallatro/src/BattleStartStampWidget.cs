/*
 * Slides two text banners in from opposite off-screen sides over 0.7s, holds them for 0.3s, and
 * then slides them out past the opposite side. After that it destroys itself and invokes the
 * caller's callback. Only the bottom text's exit tween closes the widget, so completion follows
 * that banner.
 */
using System;
using UnityEngine;

public class BattleStartStampWidget : MonoBehaviour
{
	private const float SLIDE_IN_TIME = 0.7f;

	private const float WAIT_DELAY = 0.3f;

	private const float SLIDE_OUT_TIME = 0.7f;

	public GameObject topText;

	public GameObject bottomText;

	private Callback m_animCompleteCallback;

	public void Populate(Callback onAnimCompleteCallback)
	{
		m_animCompleteCallback = onAnimCompleteCallback;
		// An offset of 10000 units starts the top text far to the left and the bottom text far to
		// the right.
		topText.transform.localPosition = new Vector3(-10000f, topText.transform.localPosition.y, topText.transform.localPosition.z);
		bottomText.transform.localPosition = new Vector3(10000f, bottomText.transform.localPosition.y, bottomText.transform.localPosition.z);
		LeanTween.moveLocalX(topText, 0f, 0.7f).setEase(LeanTweenType.easeOutCubic).setOnComplete((Action)TweenOutTop);
		LeanTween.moveLocalX(bottomText, 0f, 0.7f).setEase(LeanTweenType.easeOutCubic).setOnComplete((Action)TweenOutBottom);
	}

	private void TweenOutTop()
	{
		LeanTween.moveLocalX(topText, 10000f, 0.7f).setEase(LeanTweenType.easeInCubic).setDelay(0.3f);
	}

	private void TweenOutBottom()
	{
		LeanTween.moveLocalX(bottomText, -10000f, 0.7f).setEase(LeanTweenType.easeInCubic).setDelay(0.3f).setOnComplete((Action)CloseWidget);
	}

	public void CloseWidget()
	{
		// Destroy is deferred to the end of the frame, so the callback still runs while the object
		// exists.
		Destroy(base.gameObject);
		if (m_animCompleteCallback != null)
		{
			m_animCompleteCallback();
		}
	}

	public void DisableAutoLocalize()
	{
		LocalizeText[] componentsInChildren = GetComponentsInChildren<LocalizeText>();
		foreach (LocalizeText localizeText in componentsInChildren)
		{
			Destroy(localizeText);
		}
	}
}
