using UnityEngine;

/**
 * All equipment components should extend from this class
 */
public class Equipment : MonoBehaviour {

    public GameObject owner
    {
        get
        {
            return m_owner;
        }
    }

    public bool Embedded;

    public bool maintainLocalScale = true;

    protected EquipmentStats m_equipmentStats;
    protected UnitStats m_ownerStats;

    protected GameObject m_owner;

    // Use this for initialization
    protected virtual void Start ()
    {
        m_equipmentStats = GetComponent<EquipmentStats>();

        if (Embedded == true && m_owner == null)
        {
            if (transform.root.gameObject.GetComponent<Attack>() != null)
            {
                m_owner = transform.root.gameObject;
            }
            else
            {
                // Backup plan. Going up parents manually.
                Transform parentTransform = transform.parent;
                if (parentTransform)
                {
                    while (parentTransform != transform.root)
                    {
                        // We found the attack
                        if (parentTransform.GetComponent<Attack>() != null)
                        {
                            m_owner = parentTransform.gameObject;
                            break;
                        }

                        parentTransform = parentTransform.parent;
                    }
                }
            }

            if (m_owner && m_owner.GetComponent<Attack>())
            {
                m_ownerStats = m_owner.GetComponent<UnitStats>();
            }
            else
            {
                Debug.LogWarning("Equipment components must be descendant children of a parent with an attack component");
            }
        }

        if (maintainLocalScale == true)
        {
            transform.localScale = Vector3.one;
        }
    }

    /**
     * Called by Weapon, which needs to know who the owner is ahead of time because
     * to do damage through PerformDamage it passes itself through as owner
     **/
    public void OnAttach(GameObject owner)
    {
        this.m_owner = owner;
        this.m_ownerStats = m_owner.GetComponent<UnitStats>();
    }
}
