/*
 * Shows a progress bar widget over the object while its progress is running, and removes it
 * otherwise. Each property setter stores a changed value and calls RefreshProgressBar. On first
 * need, RefreshProgressBar creates the widget, parents it under buildingProgressGrid and hooks
 * GetProgressBarText as its label; on each call it copies the current value, max and icon into it.
 * The object-pool hooks reset all progress state to hidden and zero, then chain to the base class
 * pool init and report complete only once the base does.
 */
using System.Collections;
using UnityEngine;
using Jallatro.Utils;

public class ProgressableObjectBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
    private AttachableProgressBar m_progressBar = null;
    /// <summary>
    /// Starts true, so no bar is created until a caller clears it.
    /// </summary>
    private bool m_progressBarHidden = true;
    private bool m_ObjectPoolInitialized = false;
    private int m_currentProgressBarValue;
    private int m_maxProgressBarValue;
    private Sprite m_progressBarIconSprite = null;

    /// <summary>
    /// Setters in this class refresh only when the value actually changes, so assigning the same
    /// value again does no widget work.
    /// </summary>
    public bool progressBarHidden
    {
        get
        {
            return m_progressBarHidden;
        }
        set
        {
            if (m_progressBarHidden != value)
            {
                m_progressBarHidden = value;
                RefreshProgressBar();
            }
        }
    }

    protected int currentProgressBarValue
    {
        get
        {
            return m_currentProgressBarValue;
        }
        set
        {
            if (m_currentProgressBarValue != value)
            {
                m_currentProgressBarValue = value;
                RefreshProgressBar();
            }
        }
    }

    protected int maxProgressBarValue
    {
        get
        {
            return m_maxProgressBarValue;
        }
        set
        {
            if (m_maxProgressBarValue != value)
            {
                m_maxProgressBarValue = value;
                RefreshProgressBar();
            }
        }
    }

    protected Sprite progressBarIconSprite
    {
        get
        {
            return m_progressBarIconSprite;
        }
        set
        {
            if (m_progressBarIconSprite != value)
            {
                m_progressBarIconSprite = value;
                RefreshProgressBar();
            }
        }
    }

    /// <summary>
    /// Detaching on both disable and destroy keeps the widget from staying on screen after this
    /// object is deactivated or destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (m_progressBar)
        {
            m_progressBar.Detach(false);
        }
    }

    private void OnDisable()
    {
        if (m_progressBar)
        {
            m_progressBar.Detach(false);
        }
    }

    private void RefreshProgressBar()
    {
        bool detach = false;

        if (!progressBarHidden)
        {
            // The bar is visible only inside a running range: for max 10, values 0 through 9 show
            // it as for example 5/10, while 10, a negative value or a max of 0 detach it.
            if ((m_maxProgressBarValue > 0) && (m_currentProgressBarValue >= 0) && (m_currentProgressBarValue < m_maxProgressBarValue))
            {
                // The widget is created lazily the first time a valid range is shown; while the
                // reference is live, later refreshes reuse it.
                if (m_progressBar == null)
                {
                    GameObject progressBarObject = GameObjectUtil.InstantiateGameObject("gui/widgets/AttachableProgressBar");
                    if (progressBarObject != null)
                    {
                        UIUtil.AttachChild(buildingProgressGrid.gameObject, progressBarObject, false);

                        m_progressBar = progressBarObject.GetComponent<AttachableProgressBar>();
                        if (m_progressBar != null)
                        {
                            m_progressBar.progressBar.textFormatter = this.GetProgressBarText;
                        }
                    }
                }

                if (m_progressBar != null)
                {
                    m_progressBar.progressBar.currentValue = m_currentProgressBarValue;
                    m_progressBar.progressBar.maxValue = m_maxProgressBarValue;
                    m_progressBar.progressBar.iconSprite = m_progressBarIconSprite;
                }
            }
            else
            {
                detach = true;
            }
        }
        else
        {
            detach = true;
        }

        // Detach runs only if a widget was created; the reference itself is kept.
        if (detach && m_progressBar != null)
        {
            m_progressBar.Detach(false);
        }
    }

    public virtual string GetProgressBarText(ProgressBarBehaviour progressBar)
    {
        return progressBar.currentValue + "/" + progressBar.maxValue;
    }

    /// <summary>
    /// Fields are set directly rather than through the properties, so the reset triggers no
    /// refresh; the coroutine then polls the base init every 0.1 seconds.
    /// </summary>
    IEnumerator ObjectPoolAwake()
    {
        // Base values
        m_progressBarHidden = true;
        m_currentProgressBarValue = 0;
        m_maxProgressBarValue = 0;
        m_progressBarIconSprite = null;

        base.RequestObjectPoolInit();
        while (!base.ObjectPoolInitComplete())
        {
            yield return new WaitForSeconds(0.1f);
        }

        m_ObjectPoolInitialized = true;
    }

    public void RequestObjectPoolInit()
    {
        m_ObjectPoolInitialized = false;

        // An inactive object cannot run coroutines, so in that case the flag stays false until a
        // later request.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }
}
