/*
 * Pops a UI element in after a delay. Each enable hides any Text on the object, resets its scale
 * and cancels running tweens; after delay seconds the text reappears and the object scales back
 * and forth toward addVector with an overshooting ease.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShakeObject : MonoBehaviour 
{
	private Vector3 m_startScale;
	public Vector3 addVector = Vector3.one;
	public float time = 1.0f;
	public float delay = 2.0f;

	void Awake()
	{
		// Captured once, so every enable restarts from the same original scale.
		m_startScale = transform.localScale;
	}

	void OnEnable () 
	{
		Text text = GetComponent<Text>();
		if(text)
		{
			text.enabled = false;
		}
	
		transform.localScale = m_startScale;
		LeanTween.cancel(gameObject);
		Invoke("Resize", delay);
	}
	
	public void Resize()
	{
		Text text = GetComponent<Text>();
		if(text)
		{
			text.enabled = true;
		}

		RectTransform rTransform = (RectTransform)gameObject.transform;
		LeanTween.scale(rTransform, addVector, time).setEase(LeanTweenType.easeOutBack).setLoopType(LeanTweenType.pingPong).setUseEstimatedTime(true);
	}
}
