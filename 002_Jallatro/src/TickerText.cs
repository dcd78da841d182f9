/*
 * Scrolls a localized ticker string through a Text field, one character at a time, at
 * charactersPerSecond. When no textfield or no text is available, Start removes the component and,
 * for missing text, hides the given container. Each Update restarts the scroll if the contents
 * changed, shows the string unmoved if it fits within the visible character count, and otherwise
 * advances an offset into a doubled copy built by NewText.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;

public class TickerText : MonoBehaviour
{
    public Text textfield;

    public string localizationName = "CityHUD_Ticker";

    public GameObject containerToHideIfTickerIsAbsent;
    public float charactersPerSecond = 2.0f;

    private string tickerContents;
    private string textUsing;
    private string scrollBasis;
    private string scrollText;
    private int currChar = 0;
    private float timer = 0;

    void Start()
    {
        if(textfield == null)
        {
            Debug.Log("No valid textfield for ticker");
            // Destroy(this) removes only this component; the GameObject stays.
            Destroy(this);
            return;
        }

        tickerContents = string.Empty;
        if(LocalizationHelper.Instance.HasText(localizationName))
        {
            tickerContents = LocalizationHelper.Instance.GetText(localizationName);
            NewText();
        }

        if(tickerContents == string.Empty)
        {
            // Without ticker text, remove this behaviour and hide the container.
            Destroy(this);

            if(containerToHideIfTickerIsAbsent != null)
            {
                containerToHideIfTickerIsAbsent.gameObject.SetActive(false);
            }

            return;
        }
    }

    void Update()
    {
        if (textUsing != tickerContents)
        {
            NewText();
        }

        if (tickerContents == string.Empty)
        {
            return;
        }
        else if (tickerContents.Length <= textfield.cachedTextGenerator.characterCountVisible)
        {
            textfield.text = tickerContents;
            return;
        }
        else
        {
            // Seconds per character. For example, at 2 characters per second this is 0.5 s. A
            // timer of 1.3 s moves the offset forward floor(2.6) = 2 characters and keeps the
            // remaining 0.3 s for later.
            float timeToUse = 1.0f / charactersPerSecond;

            if (timer > timeToUse)
            {
                int timeInFrames = Mathf.FloorToInt(timer / timeToUse);
                // The modulo keeps the offset below the text length L, so a window of L characters
                // always fits inside the doubled basis of length 2L + 1.
                currChar = (currChar + timeInFrames) % textUsing.Length;
                timer -= timeInFrames * timeToUse;
                scrollText = scrollBasis.Substring(currChar, textUsing.Length);
            }

            // Time is added after the check, so time gathered this frame moves the text on a later
            // frame.
            timer += Time.deltaTime;

            textfield.text = scrollText;
        }
    }

    void NewText()
    {
        textUsing = tickerContents;
        // The space separates the end of the text from its repeat. For example, "Hi" becomes "Hi
        // Hi", and windows of length 2 start at offset 0 or 1.
        scrollBasis = textUsing + " " + textUsing;
        currChar = 0;
        scrollText = scrollBasis.Substring(currChar, textUsing.Length);
        timer = 0;
    }
}
