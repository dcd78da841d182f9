/*
 * Supports tooltips. A trigger remembers a localization key and, when clicked, asks ToolTipManager
 * to show the localized text for its own object. A tooltip window fades in, fades out on the next
 * left-button release and then destroys itself.
 */
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public class ToolTipTrigger : MonoBehaviour
{
    private string m_localizationKey;

    // -------------------------------------------------------------------------
    
    public void Populate(string localizationKey)
    {
        m_localizationKey = localizationKey;
    }

    public virtual void OnClick()
    {
        MonoBehaviourSingleton<ToolTipManager>.instance.DisplayToolTip(gameObject, LocalizationHelper.Instance.GetText(m_localizationKey));
    }
}

public class ToolTipWindow : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Image background;
    public Text toolTipText;
    
    public float tweenInTime = 0.2f;
    public float tweenOutTime = 0.5f;
    public float killTime = 2.0f;

    private bool m_hiding;

    // -------------------------------------------------------------------------
    
    private void Update()
    {
        // A left-button release anywhere closes the tooltip, and the flag stops a second fade-out
        // from starting while one is already running.
        if (!m_hiding && Input.GetMouseButtonUp(0))
        {
            Hide();
        }
    }

    // -------------------------------------------------------------------------
    
    public void OnClick()
    {
        
    }

    public void Display()
    {
        // Fades the canvas group's alpha from 0 to 1 over tweenInTime, applying each step through
        // OnTween.
        LeanTween.value(gameObject, OnTween, 0.0f, 1.0f, tweenInTime);
    }

    public void Hide()
    {
        if (m_hiding)
        {
            return;
        }

        m_hiding = true;
        
        // The window is destroyed only after the fade-out finishes, through OnTweenOut.
        LeanTween.value(gameObject, OnTween, 1.0f, 0.0f, tweenOutTime).setOnComplete(OnTweenOut);
    }
    
    public void OnTweenOut()
    {
        Destroy(gameObject);
    }

    public void OnTween(float alpha)
    {
        canvasGroup.alpha = alpha;
    }

}
