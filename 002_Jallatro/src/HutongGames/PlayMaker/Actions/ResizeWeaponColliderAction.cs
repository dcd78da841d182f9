/*
 * Scales the capsule collider and the TrailEnd point of every Weapon under the caster by one
 * factor, then finishes at once. It multiplies when decrease is false and divides when decrease is
 * true. Because both directions use the same factor, an increase followed by a decrease with the
 * same size restores the original dimensions.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Resizes weapon collider")]
	public class ResizeWeaponColliderAction : FsmStateAction
	{
		public FsmOwnerDefault casterFsmGameObject;

		[Tooltip("Percentage to increase")]
		[RequiredField]
		public FsmFloat size;
		public FsmBool decrease;

		public ResizeWeaponColliderAction()
		{
		}
		
		public override void Reset()
		{
			size = null;
			decrease = null;
		}
		
		public override void OnEnter()
		{
			
			GameObject goCaster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			
			Weapon[] weapons = goCaster.GetComponentsInChildren<Weapon>();
			foreach(Weapon weapon in weapons) {
				// Only capsule colliders are resized; a weapon with another collider type still
				// has its trails adjusted below.
				if(weapon.GetComponent<Collider>() is CapsuleCollider) {
				
					CapsuleCollider capsule = weapon.GetComponent<Collider>() as CapsuleCollider;
					Vector3 center = capsule.center;
				
					if(!decrease.Value)
					{
						// size is a plain factor: 1.5 turns height 2, radius 0.5 and center y 1
						// into 3, 0.75 and 1.5.
						capsule.height = capsule.height * size.Value;
						capsule.radius *= size.Value;			
						center.y *= size.Value;
					}
					else
					{
						capsule.height = capsule.height / size.Value;
						capsule.radius /= size.Value;			
						center.y /= size.Value;
					}
					
					capsule.center = center;
				}
				
				MeleeWeaponTrail[] trails = weapon.GetComponentsInChildren<MeleeWeaponTrail>();
				foreach(MeleeWeaponTrail trail in trails) {
					// Only the local y of the child named TrailEnd moves, so with size 1.5 an end
					// at y 2 goes to 3 and back to 2 on decrease.
					Transform trailEnd = trail.transform.Find("TrailEnd");
					if(trailEnd != null) {
						float y = trailEnd.localPosition.y;
					
						if(!decrease.Value)
						{
							y = y * size.Value;
						}
						else
						{
							y = y / size.Value;
						}
					
						trailEnd.localPosition = new Vector3(trailEnd.localPosition.x, y, trailEnd.localPosition.z);
					}	
				}
			}
			Finish();
		}
	}
}
