/*
 * Shows an arrow prompt as a child of this object a set delay after the component is enabled, and
 * hides it when the component is disabled. The callToAction property builds the arrow the first
 * time it is needed and reuses it on every later enable.
 */
using System.Collections;
using UnityEngine;
using Jallatro.Utils;
using Jallatro.Constants;

public class DisplayGUIOnActive : MonoBehaviour
{

    #region Fields

    private GameObject m_callToAction;

    public float delay = 2f;
    public Vector3 rotation = new Vector3(0, 0, 270);
    public Vector3 position = new Vector3(0, 0, 0);

    #endregion

    #region Properties

    public GameObject callToAction
    {
        get
        {
            // The arrow is created inactive, rotated, attached and anchored here, so it stays
            // hidden until DoRun turns it on.
            if (m_callToAction == null)
            {
                m_callToAction = UltraAssetManager.Instantiate("gui/FTUEArrowOnly");
                m_callToAction.SetActive(false);
                m_callToAction.transform.eulerAngles = rotation;
                UIUtil.AttachChild(gameObject, m_callToAction, false);

                RectTransform rect = (RectTransform) m_callToAction.transform;
                rect.anchoredPosition = position;

            }
            return m_callToAction;
        }

    }

    #endregion

    #region Behaviour disable/enable

    private IEnumerator DoRun()
    {
        yield return new WaitForSeconds(delay);
        // Second check on component enable. Sincronization between StartCoroutine and OnDisable issue.
        if (enabled)
        {
            callToAction.transform.SetParent(gameObject.transform);
            callToAction.SetActive(true);
        }
    }

    #endregion

    #region Unity general methods

    void OnEnable()
    {
        StartCoroutine(DoRun());
    }

    void OnDisable()
    {
        // This tests the field rather than the property, so disabling never creates an arrow that
        // was not built yet.
        if (m_callToAction)
        {
            callToAction.SetActive(false);
        }
    }

    #endregion
}
