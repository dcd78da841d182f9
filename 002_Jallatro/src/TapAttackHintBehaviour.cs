/*
 * Counts taps in the upper half of the screen. When consecutiveBadTaps of them arrive within
 * badTapInterval of the first one, it shows a localized hint once through HUDManager. Update
 * clears the count when the interval runs out, and a tap in the lower half clears the count and
 * hides the hint. Example: with 3 taps and an interval of 1, upper taps at 0, 0.4 and 0.8 seconds
 * show the hint on the third tap.
 */
using UnityEngine;
using Jallatro.Helpers;

/*
 * When attempting a particular sequence of off-screen taps show an informational hint
 */
public class TapAttackHintBehaviour : MonoBehaviour {

    public int consecutiveBadTaps = 1;
    public float badTapInterval = 1;

	/// <summary>
	/// The timer only runs while this count is above zero.
	/// </summary>
	private int m_badTapCount = 0;
    private float m_intervalTimer = 0;
    private bool m_hintActivated = false;
    

    void Update()
    {
        // this block detects what to do when ticking an interval between up tap events
        if(m_badTapCount > 0)
        {
            m_intervalTimer += Time.deltaTime;
            if(m_intervalTimer >= badTapInterval)
            {
                m_badTapCount = 0;
            }
        }
    }


    // callback from the attack button behaviour script
    public void RegisterAttackTap(Vector2 gesturePosition)
    {
        // Screen.height / 2 is integer division, and a tap exactly on that line counts as a lower
        // tap.
        if (gesturePosition.y > Screen.height / 2)
        {
            ++m_badTapCount;

            // The timer starts from the first upper tap in a run.
            if(m_badTapCount == 1)
            {
                m_intervalTimer = 0;
            }

            // m_hintActivated keeps the message from showing again until a lower tap hides it.
            if(m_badTapCount >= consecutiveBadTaps && (m_intervalTimer <= badTapInterval) && !m_hintActivated)
            {
                if(HUDManager.instance != null)
                {
                    string msg = LocalizationHelper.Instance.GetText("FTUE_controls_mobile_attack");
                    HUDManager.instance.ShowBattleStatusMessage("tapAttackHint", msg);
                }

                m_hintActivated = true;
            }
        }
        else
        {
            m_badTapCount = 0;

            if(m_hintActivated)
            {
                if (HUDManager.instance != null)
                {
                    HUDManager.instance.HideBattleStatusMessage("tapAttackHint");
                }

                m_hintActivated = false;
            }
        }
    }
}
