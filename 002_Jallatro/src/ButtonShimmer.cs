/*
 * Adds a periodic light sweep over a UI button. On enable it instantiates a Shimmer prefab as a
 * child and copies the button image's sprite and image type onto the prefab's mask image, so the
 * sweep is clipped to the button's shape. Update starts a sweep whenever the whole seconds since
 * startup are a multiple of shimmerInterval. On low-end devices the component destroys itself
 * instead.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using Jallatro.Utils;

public class ButtonShimmer : MonoBehaviour {

    public float shimmerLength = 4f;
    public float shimmerInterval = 8f;
    public float shimmerTweenTime = 1f;

    public Image buttonToShimmerImage;
    public RectTransform shimmerContainer;
    public Mask mask;
    public Image imageMask;
    public GameObject shimmerGO;

    private float m_lastShimmer = 0f;
	private bool m_initialized = false;

	private IEnumerator Initialize() {
		// Guard so that re-enabling the component does not instantiate a second shimmer.
		if (m_initialized) { yield break; }
		if(QualitySettingsUtil.IsLowEndDevice()){
            Destroy(this);
            yield break;
        }

        shimmerGO = UltraAssetManager.Instantiate("intro/Shimmer");
        shimmerContainer = shimmerGO.transform.Find("ShContainer").transform as RectTransform;
        UIUtil.AttachChild(gameObject, shimmerGO, false);

        // The image comes from the Button when there is one; otherwise the first Image found in
        // this object or its children is used.
        Button buttonToShimmer = gameObject.GetComponent<Button>();
        if (buttonToShimmer != null) {
            buttonToShimmerImage = buttonToShimmer.image;
        }else{
            buttonToShimmerImage = gameObject.GetComponentInChildren<Image>();
        }

        mask = shimmerGO.GetComponent<Mask>();
        imageMask = shimmerGO.GetComponent<Image>();
        imageMask.sprite = buttonToShimmerImage.sprite;
        imageMask.type = buttonToShimmerImage.type;
		m_initialized = true;
	}

    public void OnEnable() {
		StopCoroutine("Initialize");
		StartCoroutine(Initialize());
    }

    public void Update() {
		if(!m_initialized) { return; }
        // Comparing the floored time with m_lastShimmer makes a sweep fire once per qualifying
        // second: with interval 8, at 16.3 s floor gives 16, 16 % 8 == 0, so it fires, and later
        // frames in that second match m_lastShimmer.
        float time = Mathf.FloorToInt(Time.realtimeSinceStartup);
        if (time != m_lastShimmer && Mathf.Floor(Time.realtimeSinceStartup) % shimmerInterval == 0 ) {
            Shimmer();
        }
    }

    private void Shimmer() {
        shimmerContainer.anchoredPosition = Vector2.zero;
        // Slides the container from zero to the button width times shimmerLength, e.g. 100 × 4 =
        // 400, over shimmerTweenTime; clamp looping restarts each of the 2 repeats from zero.
        LeanTween.move(shimmerContainer, new Vector2(buttonToShimmerImage.rectTransform.rect.width * shimmerLength, 0), shimmerTweenTime).setRepeat(2).setLoopClamp();
        m_lastShimmer = Mathf.Floor(Time.realtimeSinceStartup);
    }
}
