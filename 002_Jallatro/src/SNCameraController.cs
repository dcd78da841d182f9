/*
 * Follows the current hero with a smoothed third-person camera. Start disables the component and
 * picks a zoom range for the mode and device, then waits for the SCENE_READY message. OnSceneReady
 * unsubscribes and starts a coroutine that polls until SwapHero has a hero, places the camera and
 * enables it. While enabled, joystick events set an action direction and a sideways lean.
 * LateUpdate moves the camera toward the target plus a zoom-scaled offset, using m_bounceDampen as
 * the smooth time. The public notify and look-at calls reset m_bounceDampen, which sets how
 * quickly the camera catches up.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using Jallatro.Constants;
using Jallatro.Helpers;

public class SNCameraController : MonoBehaviour
{
    // The direction the camera is pointed 
    private ActionDirection m_actionDirection;

    // Indicates if camera is in action, i.e. moving
    private bool m_actionMode;

    // Current zoom value
    private float m_currZoom;

    // Max zoom value
    private float m_maxZoom;

    // Min zoom value
    private float m_minZoom;

    // Delta zoom offset 
    private float m_bounceZoom;

    // Should the camera look at the m_referencePosition instead of the target?
    private bool m_useLookAtPosition;

    // The target of the camera
    private GameObject m_target;

    // Has the camera been initialized?
    private bool m_initialized;

    // Amount of lean to camera
    private float m_zLean;

    public Vector3 DefaultOffset = new Vector3(-1.1f, 0.5f, -1.1f);
    public Vector3 ActionLeft = new Vector3(-1.1f, 0.5f, -1.1f);
    public Vector3 ActionCenter = new Vector3(-1.1f, 0.5f, -1.1f);
    public Vector3 ActionRight = new Vector3(-1.1f, 0.5f, -1.1f);

    public float ActionRotationSpeed = 3.0f;
    public float NormalRotationSpeed = 4.0f;

    private float m_bounceDampen = 0.2f;

    // The reference position the camera points to
    private Vector3 m_lookAtPosition = Vector3.zero;

    // cache
    private Vector3 m_velocity = Vector3.zero;

    private Vector3 m_leanOffset = Vector3.zero;
    private float m_zLeanStep = 0.005f;

    // Use this for initialization
    void Start()
    {
        // OnEnable has already subscribed to the joystick, so disabling here also unsubscribes
        // through OnDisable. Joystick input and LateUpdate are ignored until OnCameraReady enables
        // the component again.
        enabled = false;
        Messenger.AddListener("SCENE_READY", OnSceneReady);

        // Example: in guild boss mode the zoom starts at 38 and is kept within 24 to 40.
        if (GuildBossHelper.instance.IsGuildBossMode())
        {
            m_currZoom = GUILD_BOSS_ZOOM_DEFAULT;
            m_maxZoom = GUILD_BOSS_ZOOM_MAX;
            m_minZoom = GUILD_BOSS_ZOOM_MIN;
        }
        else if (QualitySettingsUtil.IsLowEndDevice())
        {
            m_currZoom = ASSAULT_LOW_END_ZOOM_DEFAULT;
            m_maxZoom = ASSAULT_LOW_END_ZOOM_MAX;
            m_minZoom = ASSAULT_LOW_END_ZOOM_MIN;
        }
        else
        {
            m_currZoom = ASSAULT_ZOOM_DEFAULT;
            m_maxZoom = ASSAULT_ZOOM_MAX;
            m_minZoom = ASSAULT_ZOOM_MIN;
        }
    }

    void OnDestroy()
    {
        // OnSceneReady may already have removed the listener, so removal only happens while one is
        // registered.
        if (Messenger.HasListener("SCENE_READY"))
        {
            Messenger.RemoveListener("SCENE_READY", OnSceneReady);
        }
    }

    private void OnSceneReady()
    {
        if (Messenger.HasListener("SCENE_READY"))
        {
            Messenger.RemoveListener("SCENE_READY", OnSceneReady);
        }

        StartCoroutine(OnCameraReady());
    }

    IEnumerator OnCameraReady()
    {
        // Polls every 0.1 seconds, because the hero can appear after the scene is ready.
        while (SwapHero.instance == null || SwapHero.instance.currentHero == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        m_target = SwapHero.instance.currentHero;

        // Starts 50 units back on x and 30 units up, facing the hero, so the first frames sweep in
        // under the slower START_DAMP smooth time.
        transform.position = new Vector3(m_target.transform.position.x - 50.0f, 30.0f, m_target.transform.position.z);
        Vector3 relativePos = m_target.transform.position - transform.position;
        Quaternion targetRotation = Quaternion.LookRotation(relativePos);
        transform.rotation = targetRotation;

        m_bounceDampen = START_DAMP;

        enabled = true;
        m_initialized = true;
    }

    void OnEnable()
    {
        UltraJoystick.On_JoystickMove += On_JoystickMove;
    }

    void OnDisable()
    {
        UltraJoystick.On_JoystickMove -= On_JoystickMove;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Uses unscaled time so the camera keeps moving when Time.timeScale changes.
        float dt = Time.unscaledDeltaTime;
        UpdateCamera(dt);
    }

    private void UpdateCamera(float amount)
    {
        if (!m_initialized)
        {
            return;
        }

        if (SwapHero.instance != null)
        {
            // A hero change shortens the smooth time to SWAP_HERO_DAMP, so the camera catches up
            // with the new target.
            if (SwapHero.instance.currentHero != null && SwapHero.instance.currentHero != m_target)
            {
                m_bounceDampen = SWAP_HERO_DAMP;
            }
            m_target = SwapHero.instance.currentHero;
        }

        if (m_target == null)
        {
            return;
        }

        Vector3 actionOffset = Vector3.zero;

        // Any other direction value leaves actionOffset at zero.
        switch (m_actionDirection)
        {
            case ActionDirection.ActionLeft:
                actionOffset = ActionLeft;
                break;
            case ActionDirection.ActionCenter:
                actionOffset = ActionCenter;
                break;
            case ActionDirection.ActionRight:
                actionOffset = ActionRight;
                break;
        }

        // The bounce zoom decays by 6·dt of itself each frame. For example, at dt 1/60 a value of
        // 2 becomes 1.8.
        m_bounceZoom -= (m_bounceZoom * amount) * 6.0f;
        m_bounceZoom = Mathf.Clamp(m_bounceZoom, 0.0f, m_bounceZoom);

        // After a reset, the smooth time shrinks by 0.1% per frame, so the camera slowly tightens
        // its follow. For example, 1.0 becomes 0.999.
        if (m_bounceDampen > MIN_DAMP)
        {
            m_bounceDampen -= m_bounceDampen * 0.001f;
            Mathf.Clamp(m_bounceDampen, MIN_DAMP, MAX_DAMP);
        }

        // With no lean or bounce, DefaultOffset (-1.1, 0.5, -1.1) at zoom 26 gives an offset of
        // (-28.6, 13, -28.6). The lean adds between -1 and 1 on z before the offset is scaled.
        Vector3 cameraOffset = m_actionMode ? (actionOffset * (m_currZoom - m_bounceZoom)) : ((DefaultOffset + m_leanOffset) * (m_currZoom + m_bounceZoom));
        Vector3 cameraPosition = m_useLookAtPosition ? m_lookAtPosition : m_target.transform.position;
        Vector3 newCameraPos = cameraPosition;
        newCameraPos += cameraOffset;
        // Passing amount as the delta time keeps SmoothDamp on unscaled time. m_velocity carries
        // over between frames and is what GetCameraSpeed reports.
        this.transform.position = Vector3.SmoothDamp(transform.position, newCameraPos, ref m_velocity, m_bounceDampen, float.PositiveInfinity,
            amount);
        Vector3 relativePos = cameraPosition - transform.position;
        // The rotation is aimed from the updated position. Lerp closes amount·speed of the
        // remaining angle each frame; for example, 0.016 × 4 closes about 6.4%.
        Quaternion targetRotation = Quaternion.LookRotation(relativePos);
        float speed = m_actionMode ? ActionRotationSpeed : NormalRotationSpeed;
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, amount * speed);
    }

    public float GetCameraSpeed()
    {
        return m_velocity.magnitude;
    }

    public void NotifyZoom(float zoomDelta)
    {
        m_currZoom = m_currZoom += zoomDelta;
        // Example: an assault zoom of 26 plus 5 is clamped to 28.
        m_currZoom = Mathf.Clamp(m_currZoom, m_minZoom, m_maxZoom);
        m_bounceDampen = ZOOM_DAMP;
    }

    public void NotifyHeroSwapped()
    {
        m_bounceDampen = SWAP_HERO_DAMP;
    }

    public void SetLookAtPosition(Vector3 position)
    {
        // The look-at point replaces the hero both as the point followed and as the point faced,
        // until ResetLookAtPosition is called.
        m_useLookAtPosition = true;
        m_lookAtPosition = position;
        m_bounceDampen = SWAP_HERO_DAMP;
    }

    public void ResetLookAtPosition()
    {
        m_useLookAtPosition = false;
        m_lookAtPosition = Vector3.zero;
        m_bounceDampen = SWAP_HERO_DAMP;
    }

    public void On_JoystickMove(UltraJoystickMove move)
    {
        var point = move.joystickAxis;
        // Atan2(x, y) gives the stick angle clockwise from up. Adding the camera yaw makes it
        // world-relative, and Repeat wraps it into [0, 360). For example, stick right (90) with
        // yaw 300 gives 30.
        var value = Mathf.Atan2(point.x, point.y) * Mathf.Rad2Deg + GetComponent<Camera>().transform.rotation.eulerAngles.y;
        value = Mathf.Repeat(value, 360.0f);

        ActionDirection newDirection = m_actionDirection;

        // The int cast truncates the angle, so 29.9 counts as 29. Range(0,30) covers 0–29, and
        // 330–359 also counts as left. The angles 30–59, 120–159, 200–239 and 300–329 match no
        // branch and change nothing.
        if ((Enumerable.Contains(Enumerable.Range(0, 30), (int)value) || Enumerable.Contains(Enumerable.Range(330, 30), (int)value)))
        {
            m_actionDirection = ActionDirection.ActionLeft;

            // Each event moves the lean 0.005 further toward -1.
            m_zLean -= m_zLeanStep;
            m_zLean = Mathf.Clamp(m_zLean, -1.0f, 0.0f);
            m_leanOffset = new Vector3(0.0f, 0.0f, m_zLean);
        }
        else if (Enumerable.Contains(Enumerable.Range(160, 40), (int)value))
        {
            m_actionDirection = ActionDirection.ActionRight;

            m_zLean += m_zLeanStep;
            m_zLean = Mathf.Clamp(m_zLean, 0.0f, 1.0f);
            m_leanOffset = new Vector3(0.0f, 0.0f, m_zLean);
        }
        else if (Enumerable.Contains(Enumerable.Range(60, 60), (int)value) ||
                 Enumerable.Contains(Enumerable.Range(240, 60), (int)value))
        {
            m_actionDirection = ActionDirection.ActionCenter;

            // The lean eases back toward 0 at 1.25 times the step (0.00625), and the clamp stops
            // it from crossing zero.
            bool goRightMul = m_zLean > 0.0f;
            float leanMul = m_zLeanStep * 1.25f;

            if (goRightMul)
            {
                m_zLean -= leanMul;
                m_zLean = Mathf.Clamp(m_zLean, 0.0f, 1.0f);
            }
            else
            {
                m_zLean += leanMul;
                m_zLean = Mathf.Clamp(m_zLean, -1.0f, 0.0f);
            }
            m_leanOffset = new Vector3(0.0f, 0.0f, m_zLean);
        }

        // A direction change sets the smooth time to MAX_DAMP, which slows the camera's catch-up.
        if (newDirection != m_actionDirection)
        {
            m_bounceDampen = MAX_DAMP;
        }
    }

    /// <summary>
    /// The damp values are SmoothDamp smooth times in seconds, where larger values mean slower
    /// following. The zoom values multiply the camera offset.
    /// </summary>
    static float START_DAMP = 0.65f;
    static float ZOOM_DAMP = 0.2f;
    static float SWAP_HERO_DAMP = 0.3f;
    static float MIN_DAMP = 0.1f;
    static float MAX_DAMP = 1.0f;
    static float ASSAULT_ZOOM_DEFAULT = 26.0f;
    static float ASSAULT_ZOOM_MIN = 12.0f;
    static float ASSAULT_ZOOM_MAX = 28.0f;
    static float ASSAULT_LOW_END_ZOOM_DEFAULT = 17.0f;
    static float ASSAULT_LOW_END_ZOOM_MIN = 12.0f;
    static float ASSAULT_LOW_END_ZOOM_MAX = 17.0f;
    static float GUILD_BOSS_ZOOM_DEFAULT = 38.0f;
    static float GUILD_BOSS_ZOOM_MIN = 24.0f;
    static float GUILD_BOSS_ZOOM_MAX = 40.0f;

}
