/*
 * Pooled screen-space marker that follows one unit and appears only while that unit projects
 * outside the UI canvas. CreateIndicator takes an instance from the pool, parents it to the
 * billboard panel and sets unit. The pool's PoolAwake resets it, and PoolStart binds it to the
 * unit's stats, icon and background. Each Update then refreshes visibility and edge position until
 * the unit is missing or destroyed; at that point the indicator shrinks away and returns itself to
 * the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class UnitIndicator : MonoBehaviour, IObjectPoolable2
{
    #region class members

    public const float UPDATE_CULLING_DISTANCE = 30f;

    public GameObject unit;
    public Image icon;
    public Sprite guardianBackground;
    public Sprite heroBackground;

    bool m_initialized = false;
    Camera m_camera;

    DestroyableObject m_unitDestroyable;
    RectTransform m_rectTransform;
    RectTransform m_uiCanvasRectTransform;
    bool m_unitIsHidden;
    /// <summary>
    /// Once set, Update stops, so destruction starts only once per pooled use.
    /// </summary>
    bool m_insideDestructionSequence;
    /// <summary>
    /// Inset from the canvas edge, in canvas units, used when the indicator is clamped.
    /// </summary>
    float m_screenBuffer = 0;

    #endregion

    #region static methods

    public static UnitIndicator CreateIndicator (GameObject caster) {
        GameObject parentObj = null;
        if (UIManager.instance) {
            parentObj = UIManager.instance.billboardPanel;
        }
        if (parentObj == null) {
            Debug.LogError("Missing parent transform to add unit indicator.");
            return null;
        }

        GameObject go = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get("gui/UnitIndicator");
        // On any failure the method logs and returns null, and it releases the pooled object if
        // that object lacks the component.
        if (go == null) {
            Debug.LogError("Unable to create UnitIndicator GameObject.");
            return null;
        }

        UnitIndicator unitIndicator = go.GetComponent<UnitIndicator>();
        if (unitIndicator == null) {
            Debug.LogError("Missing UnitIndicator component.");
            MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(go, 0f);
            return null;
        }

        // PoolStart reads unit, so the binding takes effect only if it runs after the assignment
        // below.
        UIUtil.AttachChild(parentObj, go, false);

        // hook it to the caster
        unitIndicator.unit = caster;

        return unitIndicator;
    }

    #endregion

    #region IPoolInterface

    public void PoolAwake () {
        m_initialized = false;
        unit = null;
        m_unitDestroyable = null;
        m_unitIsHidden = false;
        m_insideDestructionSequence = false;
        m_camera = CameraUtil.GetMainCamera();
        m_rectTransform = (RectTransform)transform;
        // Scale is reset because StartDestruction leaves a released indicator scaled to zero.
        m_rectTransform.localScale = Vector3.one;

        m_uiCanvasRectTransform = UIUtil.GetUIRoot();

        // Images off and m_unitIsHidden false agree here. The unitIsHidden setter relies on this,
        // since it only redraws on change.
        Display(false);
    }

    public void PoolStart () {
        if (null != unit) {
            m_unitDestroyable = unit.GetComponent<DestroyableObject>();
            UnitStats unitStats = unit.GetComponent<UnitStats>();
            if (null != unitStats) {
                icon.sprite = SpriteHelper.instance.GetItemIcon(unitStats.model);
            }

            RefreshUnitHidden();

            // Setting background

            var childGameObject = gameObject.transform.Find("Background");
            if (null != childGameObject) {
                Image backgroundImage = childGameObject.GetComponent<Image>();
                if (unit.layer == 17) {
                    backgroundImage.sprite = guardianBackground;
                } else {
                    backgroundImage.sprite = heroBackground;
                }
            }

            // Setting screen bound buffer
            if (unit.layer == 17) {
                m_screenBuffer = 50;
            } else {
                m_screenBuffer = 125;
            }

        }

        // Set even when unit is null; in that case the next Update starts destruction.
        m_initialized = true;
    }

    void Display (bool display) {
        // Includes inactive children, so every Image under the indicator is toggled.
        var graphics = GetComponentsInChildren<Image>(true);
        if (null != graphics) {
            foreach (var graphic in graphics) {
                graphic.enabled = display;
            }
        }
    }

    bool unitIsHidden {
        get { return m_unitIsHidden; }
        set {
            if (m_unitIsHidden != value) {
                // Images are enabled when the value is true, so the indicator shows exactly while
                // the unit is off the canvas.
                Display(value);
                m_unitIsHidden = value;
            }
        }
    }

    #endregion

    #region monobehaviours

    void Update () {
        if (!m_initialized) {
            return;
        }

        if (m_insideDestructionSequence) {
            return;
        }

        if (null == unit || null == m_unitDestroyable || m_unitDestroyable.destroyed) {
            StartDestruction();
            return;
        }

        RefreshUnitHidden();
    }

    #endregion

    #region Location Logic
    /// <summary>
    /// Bounds are half the canvas size on either side of zero, so they assume centered coordinates;
    /// for a 1920 by 1080 canvas, x runs from -960 to 960.
    /// </summary>
    float yScreenBoundsTop {
        get { return m_uiCanvasRectTransform.rect.height / 2f; }
    }

    float yScreenBoundsBottom {
        get { return -m_uiCanvasRectTransform.rect.height / 2f; }
    }

    float xScreenBoundsRight {
        get { return m_uiCanvasRectTransform.rect.width / 2f; }
    }

    float xScreenBoundsLeft {
        get { return -m_uiCanvasRectTransform.rect.width / 2f; }
    }

    void RefreshUnitHidden () {
        // The Vector2 conversion drops the z of the screen point.
        Vector2 viewport = m_camera.WorldToScreenPoint(unit.transform.position);
        Vector2 anchoredPoint = UIUtil.ScreenToRectLocation(viewport);

        GameObject closestHero = null;
        if (null != SwapHero.instance) {
            closestHero = SwapHero.instance.currentHero;
        }

        // Infinity when no current hero exists, which keeps the clamp below from running.
        float distanceFromUnitToCurrentHero = Mathf.Infinity;
        if (null != closestHero) {
            distanceFromUnitToCurrentHero = Vector3.Distance(closestHero.transform.position, unit.transform.position);
        }

        if (anchoredPoint.y > yScreenBoundsTop || anchoredPoint.y < yScreenBoundsBottom
            || anchoredPoint.x > xScreenBoundsRight || anchoredPoint.x < xScreenBoundsLeft) {
            unitIsHidden = true;
        } else {
            unitIsHidden = false;
        }

        // An off-canvas unit farther than UPDATE_CULLING_DISTANCE from the current hero leaves the
        // indicator at its last position. Example: with a buffer of 125 on a 1920-wide canvas, x
        // is clamped to -835..835.
        if (unitIsHidden && distanceFromUnitToCurrentHero < UPDATE_CULLING_DISTANCE) {
            // Clamp on the screen.
            float anchoredY = Mathf.Clamp(anchoredPoint.y,
                                          yScreenBoundsBottom + m_screenBuffer,
                                          yScreenBoundsTop - m_screenBuffer);
            float anchoredX = Mathf.Clamp(anchoredPoint.x,
                                          xScreenBoundsLeft + m_screenBuffer,
                                          xScreenBoundsRight - m_screenBuffer);
            anchoredPoint.y = anchoredY;
            anchoredPoint.x = anchoredX;
            m_rectTransform.anchoredPosition = anchoredPoint;
        }
    }

    #endregion

    #region Pulse Logic
    
    /// <summary>
    /// Scales to 1.3 over 0.1 seconds and back again, ping-pong, with a loop count of 4.
    /// </summary>
    public void Pulse () {
        LeanTween.scale(m_rectTransform, new Vector3(1.3f, 1.3f, 1.3f), 0.1f)
            .setEase(LeanTweenType.easeOutBack).setLoopType(LeanTweenType.pingPong).setLoopCount(4);
    }

    #endregion


    #region Destructor
    void StartDestruction () {
        m_insideDestructionSequence = true;
        // Cancels any running tween, such as Pulse, so it cannot fight the shrink to zero; the
        // shrink takes 0.2 seconds and then releases the object.
        LeanTween.cancel(this.gameObject);
        LeanTween.scale(m_rectTransform, Vector2.zero, 0.2f).setOnComplete(DestructionFinished);
    }

    void DestructionFinished () {
        MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(this.gameObject, 0f);
    }

	#endregion
}
