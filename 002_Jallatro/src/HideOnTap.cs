/*
 * Each tap hides all direct children for about hideAmount seconds and then shows them again; a new
 * tap restarts the timer.
 */
using UnityEngine;
using System.Collections;

public class HideOnTap : MonoBehaviour 
{
	public float hideAmount = 1f;

	float m_timeHidden = 0f; 

	Coroutine m_hideRoutine;
	
	void Awake () 
	{
		EasyTouch.On_SimpleTap += OnSimpleTap;
	}
	

	void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= OnSimpleTap;
    }

	void OnSimpleTap (Gesture gesture)
	{
		m_timeHidden = hideAmount;

		if (gameObject != null && gameObject.activeInHierarchy)
		{
			if (m_hideRoutine != null)
				StopCoroutine(m_hideRoutine);
			m_hideRoutine = StartCoroutine(Hide());
		}
	}

	private IEnumerator Hide()
	{
		SetActiveChildren(false);

		while (m_timeHidden > 0f)
		{
			float timeChunk = 0.15f;
			// Counts down in 0.15 s steps, so the hidden time rounds up to a multiple of 0.15. For
			// example, hideAmount 1 takes seven steps, about 1.05 s.
			m_timeHidden -= timeChunk;
			yield return new WaitForSeconds(timeChunk);
		}

		SetActiveChildren(true);
	}

	void SetActiveChildren(bool activate)
	{
		if(gameObject != null)
		{
			foreach(Transform child in gameObject.transform)
			{
				if (child.gameObject != null)
					child.gameObject.SetActive(activate);
			}
		}
	}
}
