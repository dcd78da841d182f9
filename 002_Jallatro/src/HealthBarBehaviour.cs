/*
 * Wraps a damage bar, a health bar and a purple health bar so they are driven as one health
 * display. The value setters write to all three bars. The getters read only the normal health bar.
 * It also works as a pooled object: RequestObjectPoolInit starts a coroutine that resets the text
 * formatter and hides the purple bar. After waiting one frame it marks initialization as complete,
 * which ObjectPoolInitComplete reports.
 */
using UnityEngine;
using System.Collections;

public class HealthBarBehaviour : MonoBehaviour, IObjectPoolable
{
    public Sprite friendFillSprite;
    public Sprite foeFillSprite;
    public ProgressBarBehaviour damageBar;
    public ProgressBarBehaviour healthBar;
    public ProgressBarBehaviour purpleHealthBar;

    /// <summary>
    /// False from the time a pool init is requested until one frame after the reset coroutine
    /// starts.
    /// </summary>
    private bool m_ObjectPoolInitialized;

    /** MonoBehaviour methods **/
    private void Awake()
    {
        textFormatter = GetProgressBarText;
    }

    public IEnumerator ObjectPoolAwake()
    {
        textFormatter = GetProgressBarText;

        usePurpleHealthBar = false;

        // Waits one frame before marking initialization as complete, so the flag turns true a
        // frame after the reset values are applied.
        yield return null;

        m_ObjectPoolInitialized = true;
    }

    public void RequestObjectPoolInit()
    {
        m_ObjectPoolInitialized = false;

        // The coroutine can only start on an active object. An inactive one keeps reporting that
        // initialization is not complete.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }

    public string GetProgressBarText(ProgressBarBehaviour progressBar)
    {
        // Formats the bar as current over max. For example, 75 of 100 reads "75/100".
        return progressBar.currentValue + "/" + progressBar.maxValue;
    }

    /// <summary>
    /// Write-only, and applied only to the normal health bar. The damage and purple bars keep their
    /// own formatters.
    /// </summary>
    public ProgressBarBehaviour.TextFormatDelegate textFormatter
    {
        set
        {
            if (healthBar)
                healthBar.textFormatter = value;
        }
    }

    [System.Flags]
    public enum HealthColor {Friend, Foe};
    
    /// <summary>
    /// Chooses the fill sprite for the normal health bar only. The purple bar's look is left
    /// unchanged.
    /// </summary>
    public HealthColor healthColor
    {
        set
        {
            if (healthBar != null)
            {
                switch (value)
                {
                    case HealthColor.Friend:
                        healthBar.fillSprite = friendFillSprite;
                        break;
                    case HealthColor.Foe:
                        healthBar.fillSprite = foeFillSprite;
                        break;
                }
            }
        }
    }

    public int currentValue
    {
        // Reads only the normal health bar and truncates its value to an int. It returns 0 when
        // that bar is unassigned.
        get { return (healthBar) ? (int)healthBar.currentValue : 0; }
        
        set 
        {
            if (damageBar)
                damageBar.currentValue = value;
            
            if (healthBar)
                healthBar.currentValue = value;
            
            if (purpleHealthBar)
                purpleHealthBar.currentValue = value;
        }
    }

    /// <summary>
    /// Shows one health bar or the other, never both. The damage bar is not affected.
    /// </summary>
    public bool usePurpleHealthBar
    {
        set
        {
            if (purpleHealthBar)
                purpleHealthBar.gameObject.SetActive(value);

            if (healthBar)
                healthBar.gameObject.SetActive(!value);
        }
    }

    public int maxValue
    {
        get { return (healthBar) ? (int)healthBar.maxValue : 0; }
        
        set
        {
            if (damageBar)
                damageBar.maxValue = value;
            
            if (healthBar)
                healthBar.maxValue = value;
            
            if (purpleHealthBar)
                purpleHealthBar.maxValue = value;
        }
    }
    
    /// <summary>
    /// Only the damage bar receives this as a tween value. The health and purple bars take it
    /// directly as their current value.
    /// </summary>
    public int tweenValue
    {
        get { return (healthBar) ? (int)healthBar.tweenValue : 0; }
        
        set
        {
            if (damageBar)
                damageBar.tweenValue = value;
            
            if (healthBar)
                healthBar.currentValue = value;
            
            if (purpleHealthBar)
                purpleHealthBar.currentValue = value;
        }
    }
}
