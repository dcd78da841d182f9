/*
 * Per-unit handler that caches the unit's Attack component and plays sounds: footsteps for every
 * unit, with a rock variant for the EpicRockGuardian model, and damage, aggro and death sounds
 * only for that model.
 */
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Transactions;

public class UnitController : GameBehaviour
{
	private Attack m_attack;
	private GameObject m_target;
	public GameObject Target {
		get { return m_target; }
		set { m_target = value; }
	}

	bool m_isRockGuardian = false;
	
	protected void Start() {
		m_attack = GetComponent<Attack>();
		var itemModel = Jallatro.Utils.ItemUtil.GetItemModel(this.gameObject, false);
		// The model name is read only once, in Start, so a model change after Start does not
		// change which sounds play.
		if (null != itemModel && "EpicRockGuardian" == itemModel.name) {
			m_isRockGuardian = true;
		}
	}
		
	public virtual void TargetPositionReached () {
		// Expects an Animator on the same object, fetched on each call, and sets its Speed
		// parameter to zero.
		Animator anim = GetComponent<Animator> ();
		anim.SetFloat("Speed", 0f);
	}

	public virtual void MovedToTargetPosition () {

	}

	public Attack AttackComponent () {
		return m_attack;
	}

	public void KnockedDown () {

	}

	public void OnLeftFootTouch () {
		AudioClipName clip = m_isRockGuardian ? AudioClipName.OnRockStep : AudioClipName.OnStep;
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(clip, false);
	}

	public void OnRightFootTouch () {
		AudioClipName clip = m_isRockGuardian ? AudioClipName.OnRockStep : AudioClipName.OnStep;
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(clip, false);
	}

	public void DamageEnemy () {
		if (m_isRockGuardian) {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.OnRockDamageEnemy, false);
		}
	}

	public void OnAggro () {
		if (m_isRockGuardian) {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.OnRockAggro, false);
		}
	}

	public void OnDeath () {
		if (m_isRockGuardian) {
			MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.OnRockDeath, false);
		}
	}
}
