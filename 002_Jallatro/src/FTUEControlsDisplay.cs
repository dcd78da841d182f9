/*
 * Holds the shared state for tutorial control prompts: separate move and attack flags for whether
 * a prompt is active and whether it is visible, plus a repop timer for each. Subclasses override
 * the show and hide methods to drive the real UI, and call the base methods to keep the flags
 * correct. Populate zeroes all of this state. The force-attack methods are empty hooks here.
 */
using UnityEngine;

/// <summary>
/// Generic Behaviour for displaying FTUE movement tutorials for various controls
/// </summary>
public class FTUEControlsDisplay : MonoBehaviour {

    private bool m_moveControlsActive;
    private bool m_moveControlsVisible;
    private float m_moveControlsRepopTimer;

    private bool m_attackControlsActive;
    private bool m_attackControlsVisible;
    private float m_attackControlsRepopTimer;

    /// <summary>
    /// Seconds that an active but hidden prompt waits before showing again.
    /// </summary>
    private static float CONTROLS_REPOP_WAIT = 2.0f;

    #region public methods
    public virtual void Populate(GameObject panel)
    {
        m_moveControlsActive    = false;
	    m_moveControlsVisible   = false;
        m_moveControlsRepopTimer = 0.0f;

        m_attackControlsActive  = false;
	    m_attackControlsVisible = false;
        m_attackControlsRepopTimer = 0.0f;
    }
    #endregion 

    #region private methods

    protected void Update()
    {
        // A prompt that is active but hidden has its timer advanced and reappears after
        // CONTROLS_REPOP_WAIT seconds, about 60 frames at 30 fps.
        if (m_moveControlsActive && !m_moveControlsVisible)
        {
            m_moveControlsRepopTimer += Time.deltaTime;
            if (m_moveControlsRepopTimer >= CONTROLS_REPOP_WAIT)
            {
                ShowMoveControls();
            }
        }

        if (m_attackControlsActive && !m_attackControlsVisible)
        {
            m_attackControlsRepopTimer += Time.deltaTime;
            if (m_attackControlsRepopTimer >= CONTROLS_REPOP_WAIT)
            {
                ShowAttackControls();
            }
        }
    }

    // called in prefab
    public virtual void ActivateMoveControls(Vector2 position)
    {
        m_moveControlsActive = true;
    }

    public virtual void DeactivateMoveControls()
    {
        // Clearing the active flag stops Update from bringing the prompt back; visibility is left
        // to the subclass.
        m_moveControlsActive = false;
    }

    public virtual void ShowMoveControls()
    {
        m_moveControlsVisible = true;
    }

    // can only be called from prefab
    public virtual void HideMoveControls()
    {
        // Zeroing the timer restarts the wait, so each hide gives a full 2 seconds before a
        // still-active prompt returns.
        m_moveControlsVisible = false;
        m_moveControlsRepopTimer = 0.0f;
    }

    // call in prefab
    public virtual void ActivateAttackControls(Vector2 position)
    {
        m_attackControlsActive = true;
    }

    public virtual void DeactivateAttackControls()
    {
        m_attackControlsActive = false;
    }

    public virtual void ShowAttackControls()
    {
        m_attackControlsVisible = true;
    }

    // can only be called from prefab
    public virtual void HideAttackControls()
    {
        m_attackControlsVisible = false; 
        m_attackControlsRepopTimer = 0.0f;
    }

    // call in prefab
    public virtual void ActivateForceAttackControls() { }

    public virtual void DeactivateForceAttackControls() { }

    public virtual void ShowForceAttackControls() { }

    // can only be called from prefab
    public virtual void HideForceAttackControls() { }

    #endregion
}
