/*
 * Turns every MeleeWeaponTrail under the caster on or off to match showObject, then finishes.
 * GetComponentsInChildren skips inactive children by default, so trails on inactive objects keep
 * their state.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	[Tooltip("Show weapon trail to weapon component")]
	public class ShowWeaponTrailsAction : FsmStateAction {

		public FsmOwnerDefault casterFsmGameObject;
		
		public FsmBool showObject;

		public override void Reset() {
			showObject = null;
		}

		public override void OnEnter() {
			GameObject casterObject = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			
			MeleeWeaponTrail[] fxTrails = casterObject.GetComponentsInChildren<MeleeWeaponTrail>();
			foreach( MeleeWeaponTrail fxTrail in fxTrails ) {
				fxTrail.enabled = showObject.Value;
			}
			
			Finish();
		}
	}
}
