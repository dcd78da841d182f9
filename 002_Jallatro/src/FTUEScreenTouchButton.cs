/*
 * A tutorial button that jumps to where the screen is first touched and pulses its image. While it
 * is held with the joystick below 90% deflection, it hides itself, shows the joystick and plays a
 * ghost image sliding upward. EasyTouch and EasyJoystick events feed it: a touch start repositions
 * it once per press, and joystick moves record the current magnitude. Update uses that magnitude
 * to choose between the held, released and dragging states. The children GhostImage, TextContainer
 * and TextContainer/LowerText must exist when Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;

public class FTUEScreenTouchButton : Button
{
    GameObject m_uiCanvas;

    private Image m_ghostImage;
    private GameObject m_textContainer;
    private Text m_lowerText;
    private LTDescr m_ghostTween = null;
    private GameObject m_ultraJoystick;
    private bool m_touchDown;
    private float m_joystickMagnitude;

    protected override void Awake()
    {
        base.Awake();
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyJoystick.On_JoystickMove += new EasyJoystick.JoystickMoveHandler(OnJoystickMove);
        EasyJoystick.On_JoystickMoveEnd += new EasyJoystick.JoystickMoveEndHandler(OnJoystickMoveEnd);
    }

    protected override void OnDestroy()
    {
        // remove listeners
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyJoystick.On_JoystickMove -= new EasyJoystick.JoystickMoveHandler(OnJoystickMove);
        EasyJoystick.On_JoystickMoveEnd -= new EasyJoystick.JoystickMoveEndHandler(OnJoystickMoveEnd);
    }

    // Touch On Press Event (if joystick is not down)
    public void OnTouchStart(Gesture gesture)
    {
        // m_touchDown blocks further repositioning until Update sees a zero joystick magnitude
        // outside a press.
        if (!m_touchDown)
        {
            RectTransform tr = (RectTransform)transform;
            tr.anchoredPosition = ScreenToRectLocation(gesture.position, m_uiCanvas); // MOVE THE QUICK BATTLE BUTTON TO TOUCH PRESS
            m_touchDown = true;
        }
    }

    // Joystick Move Event
    public void OnJoystickMove(MovingJoystick move)
    {
        m_joystickMagnitude = move.joystickValue.magnitude;
    }
    
    // Joystick Let Go event
    public void OnJoystickMoveEnd(MovingJoystick move)
    {
        m_joystickMagnitude = 0;
    }

	// Use this for initialization
	protected override void Start () {
        base.Start();
        m_uiCanvas = UIUtil.GetUICanvas();
        m_ghostImage = transform.Find("GhostImage").GetComponent<Image>();
        m_ghostImage.gameObject.SetActive(false);
       
        m_textContainer = transform.Find("TextContainer").gameObject;
        m_textContainer.SetActive(false);

        m_lowerText = transform.Find("TextContainer/LowerText").GetComponent<Text>();
        
        AnimateToClick();

        m_ultraJoystick = GameObject.Find("UltraJoystick");
    }

    void Update()
    {
        RectTransform container = (RectTransform)m_textContainer.transform;
       
        // A press with the joystick under 0.90 counts as a hold. The ghost animation starts only
        // if none is running, and trails are reset every frame of the hold.
        if( currentSelectionState == Selectable.SelectionState.Pressed  && m_joystickMagnitude < 0.90f){
            
            if (m_ghostTween == null)
            {
                AnimateGhostImageStart();
            }

            // need to cancel trail bug
             TrailMetadata[] trails = GetComponentsInChildren<TrailMetadata>(true);
            foreach (TrailMetadata trail in trails)
            {
                trail.ResetTrail();
            }

            container.gameObject.SetActive(false);
            EnableJoystick();

            image.enabled = false;
        }
        else
        {
            // if joystick values is zero and joystick is not down
            if (m_joystickMagnitude == 0)
            {
                m_touchDown = false; // finish transaction
                image.enabled = true;

                // reset state
                m_lowerText.text = string.Empty;
                container.anchoredPosition = new Vector3(0, -460, 0);
                container.gameObject.SetActive(false);

                if (m_ghostTween != null)
                {
                    AnimateGhostImageStop();
                }
            }
            else // Joystick is dragging
            {
                // cancel state-ghost tweening play
                if (m_ghostTween != null)
                {
                    AnimateGhostImageStop();
                }
            }
        }
    }

    private void EnableJoystick()
    {
        m_ultraJoystick.SetActive(true);
    }

    private void DisableJoystick()
    {
        m_ultraJoystick.SetActive(false);
    }

    public void AnimateToClick()
    {
       // Scales the button image from 1 to 1.2 and back, each leg lasting 0.5 s, in an endless
       // loop.
       LTDescr tween = LeanTween.value(image.gameObject, DoAnimate, 1f, 1.2f, 0.5f).setEase(LeanTweenType.easeOutBack).setLoopType(LeanTweenType.pingPong);
    }

    public void DoAnimate(float tweenValue)
    {
        RectTransform tr = (RectTransform)image.transform;
        tr.localScale = Vector3.one * ( tweenValue );
    }

    public void OnClick()
    {
        AnimateGhostImageStart();
    }

    public void AnimateGhostImageStop()
    {
        m_ghostTween.cancel();
        m_ghostImage.gameObject.SetActive(false);
        m_ghostTween = null;
    }

    public void AnimateGhostImageStart()
    {
        // Resetting to 0 first places the ghost at its start before it shows, and cancelling any
        // tween already on it keeps two tweens from driving it.
        DoGhostAnimate(0);
        m_ghostImage.gameObject.SetActive(true);
        LeanTween.cancel(m_ghostImage.gameObject);
        m_ghostTween = LeanTween.value(m_ghostImage.gameObject, DoGhostAnimate, 0f, 1f, 2f).setEase(LeanTweenType.easeOutExpo);
        
    }

    public void DoGhostAnimate(float tweenValue)
    {
        // Maps 0..1 to anchored y from -400 to 700; for example, 0.5 gives 150.
        Vector3 tweenVector = new Vector3(0, ((tweenValue * ( 1100 )) - 400 ), 0);
        
        RectTransform tr = (RectTransform)m_ghostImage.transform;
        tr.anchoredPosition = tweenVector;

    }

    private Vector2 ScreenToRectLocation(Vector2 location, GameObject uiCanvas)
    {
        // Convert screen position to canvas position
        RectTransform canvasRect = uiCanvas.GetComponent<RectTransform>();

        // Scales screen pixels to canvas units, moves the origin from the lower-left corner to the
        // canvas centre, then nudges by (-25, 25). For example, a touch at (960, 540) on a
        // 1920x1080 screen with a 1280x720 canvas gives (640, 360) - (640, 360) + (-25, 25) =
        // (-25, 25).
        float x = canvasRect.rect.width * location.x / Screen.width;
        float y = canvasRect.rect.height * location.y / Screen.height;

        Vector2 halfPositionOffset = new Vector2(-canvasRect.rect.width / 2, -canvasRect.rect.height / 2);
        Vector2 userAdjustment = new Vector2(-25, (25));

        Vector2 targetLocation = new Vector2(x, y) + halfPositionOffset + userAdjustment;

        return targetLocation;
    }

}
