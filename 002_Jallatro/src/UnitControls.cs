/*
 * Base hero input logic. Each frame it caches the hero animator's current state and, after six
 * seconds without interaction, fires a long-idle trigger. It also offers a roll that is refused
 * while the hero is in a combat-tagged state. Subclasses call ResetIdleTimer whenever they handle
 * input, and must call base.Update so the state cache and idle timer keep running.
 */
using UnityEngine;

public class UnitControls : MonoBehaviour 
{
    protected const float IDLE_DELAY = 6.0f; // Seconds
    protected const float LUNGE_MAGNITUDE = 66;
    protected const float LUNGE_ACTION_TIME = 0.35f;
    /// <summary>
    /// This hash is compared against AnimatorStateInfo.tagHash to detect states tagged "combat".
    /// </summary>
    protected static int combatTagHash = Animator.StringToHash("combat");

    protected AnimatorStateInfo m_currentHeroState;

    public GameObject unit;
    
    protected bool m_longTapActive;

    private float m_lastInteractionTime;

    void Start()
    {
        m_lastInteractionTime = Time.fixedTime;
    }

    public virtual void Update()
    {
        if (HeroAnimator)
        {
            m_currentHeroState = HeroAnimator.GetCurrentAnimatorStateInfo(0);
        }

        // The timer resets after firing, so an idle hero gets the trigger again roughly every six
        // seconds.
        if(Time.time - m_lastInteractionTime > IDLE_DELAY)
        {
            if (HeroAnimator)
            {
                HeroAnimator.SetTrigger("LongIdleTrigger");
            }
            ResetIdleTimer();
        }
    }

    protected void ResetIdleTimer()
    {
        m_lastInteractionTime = Time.time;
    }

    protected Animator HeroAnimator
    {
        get
        {
            // The Animator is looked up on every access, so assigning a different unit takes
            // effect immediately.
            Animator anim = null;
            if (unit != null)
            {
                anim = unit.GetComponent<Animator>();
            }
            return anim;
        }
    }

    protected void Roll(Vector2 direction)
    {
        // The combat check uses the state cached in the most recent Update, not the animator's
        // live state.
        if (unit != null && m_currentHeroState.tagHash != combatTagHash)
        {
            HeroAnimator.Play("Rolling");
        }
    }
}
