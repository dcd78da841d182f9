/*
 * Loops a UI arrow back and forth between its starting local position and a point offset by (-4,
 * 1, 0). Each time the object is enabled, the arrow restarts from the start position captured in
 * Awake.
 */
using UnityEngine;

public class ArrowGuide : MonoBehaviour {

    private Vector3 m_originalPosition;

	void Awake () {
        m_originalPosition = transform.localPosition;
	}

    void OnEnable()
    {
        Animate();
    }

    public void Animate()
    {
        LeanTween.cancel(gameObject);

        transform.localPosition = m_originalPosition;

        RectTransform selfTransform = (RectTransform)transform;
        Vector3 targetPosition = m_originalPosition + new Vector3(-4, 1, 0);
        float animationSpeed = 0.5f;

        LeanTween.move(selfTransform, targetPosition, animationSpeed).setEase(LeanTweenType.easeOutBack).setLoopType(LeanTweenType.pingPong);
    }
}
