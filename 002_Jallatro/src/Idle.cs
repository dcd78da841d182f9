/*
 * Drives the Animator float "Idles" to blend between idle animations, picking a new random target
 * from time to time and easing toward it every physics step.
 */
using UnityEngine;

public class Idle : GameBehaviour {

	private float m_time;

	private Animator m_animator;

	private float m_organicBufferChangeThreshold = 0.5f;
	private float m_organicBufferChange;


	public float RandomLowerRange;


   	public float IdleState = 0.2f;
	public float m_currentIdleState = 0.2f;
	public float ChangeIdleEvery = 3;
	public float RandomUpperRange = 1f;
	public bool UseRandomRange = true;


	private void Start() {
		m_time = 0;

		m_animator = transform.GetComponent<Animator> ();

      	SetAnimator(IdleState);
		
		m_currentIdleState = IdleState;

		UpdateOrganics ();
	}

	private void FixedUpdate() {
		m_time += Time.fixedDeltaTime;

		if (UseRandomRange == true) {
			// With ChangeIdleEvery 3 and the ±0.5 offset from UpdateOrganics, a new target is
			// drawn every 2.5 to 3.5 seconds, with the interval re-rolled after each pick.
			if (m_time >= (ChangeIdleEvery + m_organicBufferChange)) {
				m_time = 0;
				IdleState = Random.Range (RandomLowerRange, RandomUpperRange);
				UpdateOrganics ();
			}
		}
		

		if(IdleState != m_currentIdleState) {
			// Lerp by fixedDeltaTime closes a fixed fraction of the gap each step (2% at 0.02 s),
			// so the value eases in and rarely equals the target exactly.
			m_currentIdleState = Mathf.Lerp(m_currentIdleState, IdleState, Time.fixedDeltaTime);
			m_animator.SetFloat("Idles", m_currentIdleState);
		}

	}

	private void UpdateOrganics() {
		m_organicBufferChange = Random.Range (-m_organicBufferChangeThreshold, m_organicBufferChangeThreshold);
	}

  	private void SetAnimator(float val) {
    	m_animator.SetFloat("Idles", IdleState);
  	}
}
