/*
 * Shows a tutorial message bubble with an optional title, a title icon on the left or right, and
 * body text typed out one character at a time. DisplayMessage configures the bubble, pops it in
 * with a 0.3 s scale-and-fade tween and starts the TypeMessage coroutine. EasyTouch taps either
 * finish the typing at once or dismiss the bubble, and dismissing raises the PlayMaker global
 * event FTUE_MESSAGE_CLOSED. Initialize must run first, because it instantiates the prefab and
 * looks up its child components. Timing uses Time.realtimeSinceStartup, so it does not depend on
 * Time.timeScale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Utils;
using Jallatro.Helpers;

public class FTUEMessageDisplay : MonoBehaviour {
    /// <summary>
    /// Minimum seconds between the end of typing and a dismissing tap, so a tap that skipped the
    /// typing does not also close the bubble.
    /// </summary>
    private const float DISMISS_DELAY = 0.3f;
    /// <summary>
    /// Length of the pop-in tween, and the wait before typing starts and taps are accepted.
    /// </summary>
    private const float DISPLAY_MESSAGE_DELAY = 0.3f;
    /// <summary>
    /// Seconds waited after each typed character that is not a space or part of a tag.
    /// </summary>
    private const float TYPEWRITER_DELAY = 0.03f;

    private GameObject m_ftueMessageDisplay;
    private GameObject m_textContainer;
    private Image m_iconLeft;
    private Image m_iconRight;
    private Text m_textTitle;
    private Text m_textArea;

    private string m_message;
    /// <summary>
    /// False until the pop-in wait ends; DismissMessage sets it back to false.
    /// </summary>
    private bool m_allowTap;
    /// <summary>
    /// A locked message ignores dismissing taps and closes only through an explicit DismissMessage
    /// call.
    /// </summary>
    private bool m_isLocked;
    private bool m_isTyping;

    /// <summary>
    /// A tap during typing sets this to zero, and the rest of the text is then appended in the same
    /// frame.
    /// </summary>
    private float m_currTypewriterDelay;
    private float m_typingDoneTimestamp;

    /// <summary>
    /// The FTUE manager's message display, added to the manager when it has none yet.
    /// </summary>
    public static FTUEMessageDisplay instance {
        get {
            FTUEManager manager = FTUEManager.instance;
            if (manager.ftueMessageDisplay == null) {
                manager.ftueMessageDisplay = manager.gameObject.AddComponent<FTUEMessageDisplay>();
            }
            return manager.ftueMessageDisplay;
        }
    }

    public bool initialized {
        get { return m_ftueMessageDisplay != null; }
    }

    public void Populate(GameObject panel) {
        Initialize(panel, FTUEManager.FTUE_MESSAGE_DISPLAY_INDEX);
    }

    /// <summary>
    /// The prefab must contain TextContainer with the children IconLeft, IconRight, TextTitle and
    /// TextArea, or these lookups throw.
    /// </summary>
    public void Initialize(GameObject panel, int siblingIndex) {
        m_ftueMessageDisplay = UltraAssetManager.Instantiate("gui/FTUEMessageDisplay");
        UIUtil.AttachChild(panel, m_ftueMessageDisplay, false);

        RectTransform rt = m_ftueMessageDisplay.GetComponent<RectTransform>();
        rt.SetSiblingIndex(siblingIndex);

        m_textContainer = this.m_ftueMessageDisplay.transform.Find("TextContainer").gameObject;

        m_iconLeft = m_textContainer.transform.Find("IconLeft").GetComponent<Image>();
        m_iconRight = m_textContainer.transform.Find("IconRight").GetComponent<Image>();

        m_textTitle = m_textContainer.transform.Find("TextTitle").GetComponent<Text>();
        m_textArea = m_textContainer.transform.Find("TextArea").GetComponent<Text>();

        // Long taps and double taps are handled the same way as simple taps.
        EasyTouch.On_SimpleTap += this.OnSimpleTap;
        EasyTouch.On_LongTap += this.OnSimpleTap;
        EasyTouch.On_DoubleTap += this.OnSimpleTap;

        m_ftueMessageDisplay.SetActive(false);
    }

    private void OnDestroy() {
        EasyTouch.On_SimpleTap -= this.OnSimpleTap;
        EasyTouch.On_DoubleTap -= this.OnSimpleTap;
        EasyTouch.On_LongTap -= this.OnSimpleTap;

        if (m_ftueMessageDisplay != null) {
            GameObject.Destroy(m_ftueMessageDisplay);
        }

        m_ftueMessageDisplay = null;
        m_textContainer = null;
        m_iconLeft = null;
        m_iconRight = null;
        m_textTitle = null;
        m_textArea = null;
    }

    /// <summary>
    /// Example: typing ends at t = 10.0; a tap at 10.2 is ignored and a tap at 10.35 dismisses the
    /// bubble.
    /// </summary>
    public void OnSimpleTap(Gesture gesture) {
        if (!m_allowTap) {
            return;
        }

        if (m_isTyping) {
            // Skip to the end.
            m_currTypewriterDelay = 0;
        }
        else if (!m_isLocked) {
            // Tap to dismiss.
            float timeSinceDisplayDone = Time.realtimeSinceStartup - this.m_typingDoneTimestamp;

            if (timeSinceDisplayDone >= DISMISS_DELAY) {
                this.DismissMessage();
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines cancels any message still being typed before the new one starts.
    /// </summary>
    public void DisplayMessage(string displayTitle, Color displayTitleColor, string displayTitleIcon, bool displayTitleAlignRight, string displayText, Vector3 displayPosition, bool lockMessage) {
        this.StopAllCoroutines();

        // Configure the message bubble.
        if (!string.IsNullOrEmpty(displayTitleIcon)) {
            // The icon is sized to its sprite's pixel rect and pushed outward by 20% of its width;
            // a 100-wide sprite sits at x = -20 on the left or +20 on the right.
            Sprite iconImage = SpriteHelper.instance.LoadSprite(displayTitleIcon);

            float width = iconImage.rect.size.x;
            float height = iconImage.rect.size.y;
            float padding = width * 0.2f;

            if (!displayTitleAlignRight) {
                m_iconLeft.sprite = iconImage;

                RectTransform rtLeft = m_iconLeft.rectTransform;
                rtLeft.sizeDelta = new Vector2(width, height);
                rtLeft.anchoredPosition = new Vector2(-padding, rtLeft.anchoredPosition.y);

                m_iconLeft.gameObject.SetActive(true);
                m_iconRight.gameObject.SetActive(false);
            } else {
                m_iconRight.sprite = iconImage;

                RectTransform rtRight = m_iconRight.rectTransform;
                rtRight.sizeDelta = new Vector2(width, height);
                rtRight.anchoredPosition = new Vector2(padding, rtRight.anchoredPosition.y);

                m_iconRight.gameObject.SetActive(true);
                m_iconLeft.gameObject.SetActive(false);
            }


        } else {
            m_iconLeft.gameObject.SetActive(false);
            m_iconRight.gameObject.SetActive(false); 
        }

        // An empty title only clears the text; the colour and alignment stay as the previous
        // message set them.
        if (!string.IsNullOrEmpty(displayTitle)) {
            m_textTitle.text = displayTitle;
            m_textTitle.color = displayTitleColor;
            m_textTitle.alignment = (displayTitleAlignRight) ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
        } else {
            m_textTitle.text = string.Empty;
        }

        m_message = displayText;

        RectTransform rtContainer = m_textContainer.GetComponent<RectTransform>();
        // Assigning the Vector3 to the Vector2 anchoredPosition drops z.
        rtContainer.anchoredPosition = displayPosition;

        m_isLocked = lockMessage;
        m_isTyping = false;

        // Use Tweening Functions.
        this.ShowTween(0);
        this.ShowUI();

        // Tweens 0 to 1 through ShowTween with an ease-out curve, using estimated (real) time like
        // the coroutine.
        LeanTween.value(this.gameObject, this.ShowTween, 0, 1, DISPLAY_MESSAGE_DELAY).setEase(LeanTweenType.easeOutExpo).setUseEstimatedTime(true);

        this.StartCoroutine(this.TypeMessage());
    }

    /// <summary>
    /// Waits out the pop-in, enables taps, then appends m_message to the text area one character
    /// per step, pausing m_currTypewriterDelay between visible characters.
    /// </summary>
    private IEnumerator TypeMessage() {
        m_isTyping = true;

        // Initialize the typewriter delay.
        m_currTypewriterDelay = TYPEWRITER_DELAY;
        m_textArea.text = string.Empty;

        float displayTime = Time.realtimeSinceStartup + DISPLAY_MESSAGE_DELAY;
        while (Time.realtimeSinceStartup < displayTime) {
            yield return null;
        }

        m_allowTap = true;

        // Tag characters are appended without delay so rich-text markup does not slow typing. '<'
        // adds 1 to the count, or subtracts 1 when followed by '/', and tag mode ends only at a
        // '>' with a count of 0 or less. For "<b>Hi</b>", the count is 1 until "</", so the whole
        // bold span, "Hi" included, appears at once.
        bool inHTMLText = false;
        int countHTMLBracket = 0;

        for (int i = 0; i < m_message.Length; i++) {
            bool skipDelay = (m_currTypewriterDelay <= 0);
            char currChar = m_message[i];

            if (currChar == ' ') {
                skipDelay = true;
            } else if (currChar == '<') {
                inHTMLText = true;
                countHTMLBracket += (i + 1 < m_message.Length && m_message[i + 1] == '/') ? -1 : 1;
            }

            if (inHTMLText) {
                skipDelay = true;

                if (currChar == '>' && countHTMLBracket <= 0) {
                    inHTMLText = false;
                    countHTMLBracket = 0;
                }

                m_textArea.text += currChar;
            } else {
                m_textArea.text += currChar;
            }

            // Delay for typewriter effect.
            if (!skipDelay) {
                // The delay is read per character, so a tap setting it to zero takes effect from
                // the next character.
                float nextTypeTime = Time.realtimeSinceStartup + m_currTypewriterDelay;

                while (Time.realtimeSinceStartup < nextTypeTime) {
                    yield return 0;
                }
            }
        }

        m_isTyping = false;
        // Starts the DISMISS_DELAY window checked in OnSimpleTap.
        m_typingDoneTimestamp = Time.realtimeSinceStartup;

        yield return null;
    }

    /// <summary>
    /// Called by a tap on an unlocked message, or by outside code for a locked one.
    /// </summary>
    public void DismissMessage() {
        m_allowTap = false;
        this.HideUI();
        PlayMakerUtil.SendGlobalEvent("FTUE_MESSAGE_CLOSED", null);
    }

    public void ShowUI() {
        if (m_ftueMessageDisplay != null) {
            m_ftueMessageDisplay.SetActive(true);
        }
    }

    public void HideUI() {
        if (m_ftueMessageDisplay != null) {
            m_ftueMessageDisplay.SetActive(false);
        }
    }

    /// <summary>
    /// Drives both the container scale on all three axes and, when the display has a CanvasGroup,
    /// its alpha, so the bubble grows and fades in together.
    /// </summary>
    private void ShowTween(float tweenValue) {
        RectTransform rt = m_textContainer.GetComponent<RectTransform>();
        rt.localScale = new Vector3(tweenValue, tweenValue, tweenValue);

        CanvasGroup cg = m_ftueMessageDisplay.GetComponent<CanvasGroup>();

        if (cg != null) {
            cg.alpha = tweenValue;
        }
    }
}
