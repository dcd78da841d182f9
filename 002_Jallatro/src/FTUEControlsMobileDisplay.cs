/*
 * Builds the mobile tutorial prompts from two prefabs: a move prompt with a joystick thumb and a
 * finger, and an attack prompt. Activating a prompt places it at the given anchored position and
 * shows it. The move prompt also runs a looping LeanTween sequence: the thumb moves up, curves
 * down-left, sweeps across in an arc, pauses and starts again, with the finger following at a
 * fixed offset. Populate must run before the other methods, which use the objects it creates.
 */
using UnityEngine;
using Jallatro.Utils;
using Jallatro.Constants;

/// <summary>
/// Specific Behaviour for displaying FTUE movement tutorials for Mobile controls
/// </summary>
public class FTUEControlsMobileDisplay : FTUEControlsDisplay
{

    #region Fields
    
    private GameObject m_ftueControlsMove;
	private GameObject m_joystickThumb;
	private GameObject m_finger;
	private Vector3 m_originalThumbPosition;
	private Vector3 m_originalFingerPosition;
	private Vector3 m_fingerOffsetPosition;
    private LTDescr m_moveTween;

    private GameObject m_ftueControlsAttack;

    #endregion

    #region public methods
    /// <summary>
	/// Populate the display object as a child of the panel
	/// </summary>
	/// <param name="panel">The parent Panel GameObject of the display</param>
    public override void Populate(GameObject panel)
    {
        base.Populate(panel);

        // Populate Movement Pieces
        m_ftueControlsMove = UltraAssetManager.Instantiate("gui/FTUEControlsMobileMove");
		UIUtil.AttachChild(panel, m_ftueControlsMove, false);
		
		RectTransform ftueControlsMoveRect = m_ftueControlsMove.GetComponent<RectTransform>();
		// Sibling indices 1 and 2 set where the move and attack prompts sit among the panel's
		// children, and so their draw order.
		ftueControlsMoveRect.SetSiblingIndex(1);

		m_joystickThumb = m_ftueControlsMove.transform.Find("JoystickThumbImage").gameObject;
		m_finger = m_ftueControlsMove.transform.Find("FingerImage").gameObject;
		
		// store off joystick thumb and finger positions for orbit animation
		m_originalThumbPosition = m_joystickThumb.transform.localPosition;
		m_originalFingerPosition = m_finger.transform.localPosition;
		// The finger's offset from the thumb is stored so TweenMoveControlsUpdate can carry the
		// finger along with the thumb.
		m_fingerOffsetPosition = m_originalFingerPosition - m_originalThumbPosition;

        // Populate Attack Pieces
        m_ftueControlsAttack = UltraAssetManager.Instantiate("gui/FTUEControlsMobileAttack");
		UIUtil.AttachChild(panel, m_ftueControlsAttack, false);
		
		RectTransform ftueControlsAttackRect = m_ftueControlsAttack.GetComponent<RectTransform>();
		ftueControlsAttackRect.SetSiblingIndex(2);
		
		// start hidden
		m_ftueControlsMove.SetActive(false);
		m_ftueControlsAttack.SetActive(false);
	}
	#endregion

    #region Clean Up methods
	private	void OnDestroy()
	{
		// The tween is stopped first, while the thumb and finger still exist, so no pending
		// callback runs after the prompts are destroyed.
		TweenMoveControlsStop();

		if (m_ftueControlsMove != null)
		{
			UnityEngine.Object.Destroy(m_ftueControlsMove);
		}
		if (m_ftueControlsAttack != null)
		{
			UnityEngine.Object.Destroy(m_ftueControlsAttack);
		}
		m_ftueControlsMove = null;
		m_joystickThumb = null;
		m_finger = null;
		m_moveTween = null;
		m_ftueControlsAttack = null;
	}
	#endregion

	#region Behaviour disable/enable

    public override void ActivateMoveControls(Vector2 position)
    {
        RectTransform rect = m_ftueControlsMove.transform as RectTransform;
        rect.anchoredPosition = position;

        base.ActivateMoveControls(position);
        // The prompt shows at once instead of waiting for the base repop timer.
        ShowMoveControls();
    }

    public override void DeactivateMoveControls()
    {
        base.DeactivateMoveControls();
        // The base flag is cleared first, so once the prompt is hidden the base Update does not
        // bring it back.
        HideMoveControls();
    }

    public override void ShowMoveControls()
    {
        base.ShowMoveControls();
        m_ftueControlsMove.SetActive(true);
        // This has no effect when the loop is already running, because TweenMoveControlsStart only
        // begins when no tween is held.
        TweenMoveControlsStart();
    }

    

    public override void HideMoveControls()
    {
        base.HideMoveControls();
        m_ftueControlsMove.SetActive(false);
        // Stopping also puts the thumb and finger back at their stored positions, so the next show
        // starts from rest.
        TweenMoveControlsStop();
    }

	private void TweenMoveControlsStart()
	{
		// First leg: after 0.5 seconds the thumb rises 150 units over 1.4 seconds, easing out.
		// Step2 then continues from wherever it stopped.
		if (m_moveTween == null) {
			float moveUpDistance = 150.0f;
			float moveUpDuration = 1.4f;
			float moveUpDelay = 0.5f;

			Vector3 curPos = m_joystickThumb.transform.localPosition;
			Vector3 targPos = new Vector3(curPos.x, curPos.y + moveUpDistance, curPos.z);
			
			m_moveTween = LeanTween.moveLocal(m_joystickThumb, targPos, moveUpDuration)
				.setEase(LeanTweenType.easeOutExpo)
				.setDelay(moveUpDelay)
				.setOnUpdate(TweenMoveControlsUpdate)
				.setOnComplete(TweenMoveControlsStep2);
		}
	}

    private void TweenMoveControlsStep2()
	{
		// Each step checks the held tween, so the sequence goes no further once
		// TweenMoveControlsStop has cleared it.
		if (m_moveTween != null)
		{
			m_moveTween.cancel();
			
			float quadCPRatio = 0.552f;
			// The curve radius is how far the thumb has risen from its rest height. After a full
			// first leg it is 150, so the thumb ends 150 left and 150 down, back at rest height,
			// after 0.7 seconds.
			float circleX = Mathf.Abs(m_joystickThumb.transform.localPosition.y - m_originalThumbPosition.y);
			
			Vector3 curPos	= m_joystickThumb.transform.localPosition;
			Vector3 quadC1  = new Vector3(curPos.x - (quadCPRatio * circleX), curPos.y, curPos.z);
			Vector3 quadC2	= new Vector3(curPos.x - circleX, curPos.y - ((1.0f - quadCPRatio) * circleX), curPos.z);
			Vector3 targPos	= new Vector3(curPos.x - circleX, curPos.y - circleX, curPos.z);
			
			Vector3[] controlArray = new Vector3[] { curPos, quadC2, quadC1, targPos };
			float duration = 0.7f;
			
			m_moveTween = LeanTween.moveLocal(m_joystickThumb, controlArray, duration)
				.setOrientToPath(true)
					.setOnUpdate(TweenMoveControlsUpdate)
					.setOnComplete(TweenMoveControlsStep3);
		}
	}
	
	private void TweenMoveControlsStep3()
	{
		if (m_moveTween != null)
		{
			m_moveTween.cancel();

			float quadCPRatio = 1.24f;
			// Here the radius is the horizontal distance from rest, 150 after Step2. The thumb
			// sweeps 300 to the right through control points raised by 1.24 × 150 = 186, and ends
			// 150 right of rest at rest height after 1.4 seconds.
			float circleX = Mathf.Abs(m_joystickThumb.transform.localPosition.x - m_originalThumbPosition.x);
			
			Vector3 curPos	= m_joystickThumb.transform.localPosition;
			Vector3 quadC1	= new Vector3(curPos.x, curPos.y + (quadCPRatio * circleX), curPos.z);
			Vector3 quadC2	= new Vector3(curPos.x + (circleX * 2.0f), curPos.y + (quadCPRatio * circleX), curPos.z);
			Vector3 targPos	= new Vector3(curPos.x + (circleX * 2.0f), curPos.y, curPos.z);
			
			Vector3[] controlArray = new Vector3[] { curPos, quadC2, quadC1, targPos };
			float duration = 1.4f;
			
			m_moveTween = LeanTween.moveLocal(m_joystickThumb, controlArray, duration)
				.setOrientToPath(true)
					.setOnUpdate(TweenMoveControlsUpdate)
					.setOnComplete(TweenMoveControlsWait);
		}
	}
	
	private void TweenMoveControlsWait()
	{
		if (m_moveTween != null)
		{
			m_moveTween.cancel();
			
			float duration = 0.5f;
			// The 0.5 second pause is held in m_moveTween, so a stop during the pause cancels it
			// too.
			m_moveTween = LeanTween.delayedCall(duration, TweenMoveControlsReset);
		}
	}
	
	private void TweenMoveControlsReset()
	{
		// Stopping resets the thumb and finger to rest and clears the tween, which lets
		// TweenMoveControlsStart begin the loop again.
		TweenMoveControlsStop();
		TweenMoveControlsStart();
	}
	
	private void TweenMoveControlsUpdate(float value)
	{
		// Runs on every tween update. It keeps the finger at its stored offset from the thumb and
		// resets the thumb's rotation, undoing the turn applied by setOrientToPath.
		if (m_finger != null) {
			m_finger.transform.localPosition = m_joystickThumb.transform.localPosition + m_fingerOffsetPosition;
		}
		if (m_joystickThumb != null) {
			m_joystickThumb.transform.localRotation = Quaternion.identity;
		}
	}
	
	private void TweenMoveControlsStop()
	{
		if (m_moveTween != null)
		{
			m_moveTween.cancel();
			m_moveTween = null;
			
			if (m_joystickThumb != null && m_finger != null) {
				m_joystickThumb.transform.localPosition = m_originalThumbPosition;
				m_finger.transform.localPosition = m_originalFingerPosition;
			}
		}
	}

    public override void ActivateAttackControls(Vector2 position)
    {
        RectTransform rectT = m_ftueControlsAttack.transform as RectTransform;
        rectT.anchoredPosition = position;

        base.ActivateAttackControls(position);
        // The attack prompt has no animation; it is only moved, flagged and shown.
        ShowAttackControls();
    }

    public override void DeactivateAttackControls()
    {
        base.DeactivateAttackControls();
        HideAttackControls();
    }

    public override void ShowAttackControls()
    {
        base.ShowAttackControls();
        m_ftueControlsAttack.SetActive(true);
    }



    public override void HideAttackControls()
    {
        base.HideAttackControls();
        m_ftueControlsAttack.SetActive(false);
    }

    #endregion
}
