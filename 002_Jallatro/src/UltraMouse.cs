/*
 * Handles mouse feedback: a small pool of move indicators shown in turn at given world positions,
 * and switching between default, attack and move cursor textures. Start builds the pool as
 * children of this object and sets the default cursor. OnDestroy destroys the pool and restores
 * the default cursor. The cursor methods remember the active texture, so the hardware cursor is
 * replaced only on a real change.
 */
using UnityEngine;

public class UltraMouse : MonoBehaviour
{
    public GameObject moveIndicatorPrefab;
    public int maxMoveIndicators = 1;
    public Texture2D defaultCursor;
    public Texture2D attackCursor;
    public Texture2D moveCursor;
    
    private GameObject[] m_moveIndicators;
    private int m_moveIndicatorIndex;
    private Texture2D m_activeCursor;

    // ------------------------------------------------------------------------

    private void Start()
    {
        // create the pulse objects as children of UltraMouse
        if (moveIndicatorPrefab == null)
        {
            Debug.LogWarning("UltraMouse: move indicator prefab is null.");
        }
        else
        {
            // The pool is built only when a prefab is assigned; otherwise ShowMoveIndicator logs a
            // warning and returns.
            m_moveIndicators = new GameObject[maxMoveIndicators];

            for (int indicatorIndex = 0; indicatorIndex < maxMoveIndicators; ++indicatorIndex)
            {
                GameObject moveIndicator = (GameObject)GameObject.Instantiate(moveIndicatorPrefab);
                moveIndicator.name = moveIndicatorPrefab.name + "_" + indicatorIndex;
                moveIndicator.SetActive(false);
                moveIndicator.transform.SetParent(gameObject.transform);
                m_moveIndicators[indicatorIndex] = moveIndicator;
            }
        }

        m_moveIndicatorIndex = 0;
        
        ShowDefaultCursor();
    }

    private void OnDestroy()
    {
        ShowDefaultCursor();
        
        if (m_moveIndicators != null)
        {
            for (int i=0; i < m_moveIndicators.Length; ++i)
            {
                Destroy(m_moveIndicators[i]);
            }   
            m_moveIndicators = null;
        }
        
        m_moveIndicatorIndex = 0;
        m_activeCursor = null;
    }
    
    // ------------------------------------------------------------------------

    
    public void ShowMoveIndicator(Vector3 position)
    {
        if (m_moveIndicators == null)
        {
            Debug.LogWarning("UltraMouse.ShowMoveIndicator: no move indicators are prewarmed.");
            return;
        }

        if (m_moveIndicators[m_moveIndicatorIndex] == null)
        {
            Debug.LogWarning("UltraMouse.ShowMoveIndicator: move indicator is null.");
            return;
        }
        
        // activate pulse object
        GameObject moveIndicator = m_moveIndicators[m_moveIndicatorIndex];

        // nullify effects of the move indicator being ahead in the particle system order
        moveIndicator.SetActive(false);
        moveIndicator.transform.position = position;
        // Reactivating after the move restarts the indicator at its new position, even when a pool
        // of one reuses the same indicator on every call.
        moveIndicator.SetActive(true);

        // Cycles through the pool, so with maxMoveIndicators of 3 a fourth call reuses the first
        // indicator.
        m_moveIndicatorIndex += 1;
        if (m_moveIndicatorIndex >= m_moveIndicators.Length)
        {   
            m_moveIndicatorIndex = 0;
        }
    }
    

    public void ShowDefaultCursor()
    {
        // Skipped when the texture is unassigned or already active, so repeated calls every frame
        // do not reset the cursor.
        if (defaultCursor != null && m_activeCursor != defaultCursor)
        {
            m_activeCursor = defaultCursor;

            // Vector2.zero puts the cursor hotspot at the texture's top-left corner.
            Cursor.SetCursor(m_activeCursor, Vector2.zero, CursorMode.Auto);
        }
    }
    
    public void ShowAttackCursor()
    {
        // The attack cursor also needs a SwapHero instance with autopilot off; otherwise the
        // current cursor stays.
        if (attackCursor != null && m_activeCursor != attackCursor && SwapHero.instance != null && !SwapHero.instance.isAutoPilotEnabled)
        {
            m_activeCursor = attackCursor;

            Cursor.SetCursor(m_activeCursor, Vector2.zero, CursorMode.Auto);
        }
    }
    
    public void ShowMoveCursor()
    {
        if (moveCursor != null && m_activeCursor != moveCursor)
        {
            m_activeCursor = moveCursor;

            Cursor.SetCursor(m_activeCursor, Vector2.zero, CursorMode.Auto);
        }
    }

}
