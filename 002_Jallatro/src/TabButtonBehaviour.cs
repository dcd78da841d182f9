/*
 * Drives a tab button's look from three flags. Selected swaps which of two backgrounds is active,
 * interactable is copied onto every Selectable in the hierarchy, and locked shows or hides the
 * lock image. Each property setter stores its value and calls Refresh, so the visuals update at
 * once. Start refreshes once to apply the values set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabButtonBehaviour : MonoBehaviour
{
    public GameObject DefaultBackground;
    public GameObject SelectedBackground;
    public Text TabText;
    private bool m_selected;
    private bool m_interactable = true; //changes how the button looks (really doesn't need its own getter/setter. Put it here for LOLs.)
    /// <summary>
    /// Starts true, so the lock image shows until locked is set to false.
    /// </summary>
    private bool m_locked = true;

    public Image lockImage;

    #region Setters/Getters
    public bool selected
    {
        get
        {
            return m_selected;
        }
        set
        {
            m_selected = value;
            Refresh();
        }
    }

    public bool interactable
    {
        get
        {
            return m_interactable;
        }
        set
        {
            m_interactable = value;
            Refresh();
        }
    }

    public bool locked
    {
        get
        {
            return m_locked;
        }
        set
        {
            m_locked = value;
            Refresh();
        }
    }
    #endregion

    protected virtual void Start()
    {
        Refresh();
    }

    public void SetTabText(string value)
    {
        if(TabText != null)
        {
            TabText.text = value;
        }
    }

    protected void Refresh()
    {
        // Change visual style
        if (DefaultBackground != null)
        {
            // The two backgrounds are always set opposite to each other, so only one is active at
            // a time.
            DefaultBackground.SetActive(!m_selected);
        }

        if(SelectedBackground != null)
        {
            SelectedBackground.SetActive(m_selected);
        }

        //interactable
        Selectable[] selectableChildren = GetComponentsInChildren<Selectable>();
        // GetComponentsInChildren includes this object's own components and, with no argument,
        // only active children. A Selectable on an inactive child keeps its old state until the
        // next Refresh after it is enabled.
        foreach (Selectable child in selectableChildren)
        {
            child.interactable = m_interactable;
        }

        if(lockImage)
        {
            lockImage.gameObject.SetActive(m_locked);
        }
    }
}
