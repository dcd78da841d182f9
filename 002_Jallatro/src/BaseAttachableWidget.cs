/*
 * Base for world-space widgets that ride on a target object. Attach parents the widget under the
 * target, then runs Initialize for placement followed by UpdateRotation for facing; subclasses
 * override those two hooks. While a target is set, Update keeps calling UpdateRotation. Detach
 * ends the attachment by returning the object to the pool or destroying it.
 */
using UnityEngine;

public class BaseAttachableWidget : MonoBehaviour
{
    public GameObject target { get; private set; }
    
    public bool hidden
    {
        get { return m_hidden; }
        set
        {
            // Only a real change toggles the object; a hidden widget is inactive, so its Update
            // stops running too.
            if (m_hidden != value)
            {
                m_hidden = value;
                gameObject.SetActive(!m_hidden);
            }
        }
    }

    protected bool m_hidden;

    protected virtual void Update()
    {
        if (target)
        {
            UpdateRotation();    
        }
    }
    
    protected virtual void Initialize()
    {
        // Template
    }

    protected virtual void UpdateRotation()
    {
        // Template
    }
    
    public void Attach(GameObject target)
    {
        if (target != null)
        {
            this.target = target;

            // move to top of target
            transform.SetParent(target.transform, false);

            // Parenting keeps the widget's local values, so the local moves and translations in
            // Initialize are relative to the target.
            Initialize();
            UpdateRotation();
        }
        else
        {
            Debug.LogWarning("Target was null.");
        }
    }

    public void Detach(bool objectPooled=false)
    {
        // Clearing the target first stops the base Update from making any further UpdateRotation
        // calls.
        target = null;
        if (objectPooled && gameObject != null)
        {
            MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(gameObject, 0.0f);    
        }
        else
        {
            Destroy(gameObject);    
        }
    }
}
