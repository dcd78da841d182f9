/*
 * On start, plays a one-shot pop-in that scales the UI element from 0 to 3 over half a second with
 * an overshooting ease.
 */
using UnityEngine;

public class TouchGuide : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Animate();
    }

    public void Animate()
    {
        float time = 0.5f;

        // setUseEstimatedTime makes the tween run on real time, so it still plays while
        // Time.timeScale is zero.
        LeanTween.value(gameObject, OnAnimateUpdate, 0.0f, 1.0f, time).setEase(LeanTweenType.easeOutBack).setLoopType(LeanTweenType.clamp).setUseEstimatedTime(true);
    }

    public void OnAnimateUpdate(float val)
    {
        RectTransform trans = (RectTransform)transform;
        // The cast throws unless this object has a RectTransform.
        trans.localScale = val * 3 * (new Vector3(1, 1, 1));
    }
}
