/*
 * Spawns an aura prefab at the caster when the state is entered, then finishes. The aura is
 * activated with a radius scaled by the ability level and a mask for one target layer, then
 * parented to the caster so it moves with it. A missing prefab, missing caster or missing Aura
 * component logs a warning, and no aura is attached.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Attaches an aura to the caster.")]
	public class AttachPassiveAuraAction : FsmStateAction
	{
		public FsmOwnerDefault casterFsmGameObject;

		[Tooltip("Aura to attach to the caster.")]
		[RequiredField]
		public FsmGameObject auraGameObject;
		
		[RequiredField]
		[Tooltip("Radius of the aura.")]
		public FsmFloat auraRadius;

		[RequiredField]
		[Tooltip("Object layer that the aura will target.")]
		public FsmInt targetLayer;

		public override void OnEnter()
		{
			AttachAura();

			Finish();
		}

		void AttachAura()
		{
			GameObject auraPrefab = auraGameObject.Value;
			if(auraPrefab == null)
			{
				Debug.LogWarning("Unable to attach aura: aura prefab is null.");
				return;
			}

			GameObject caster = Fsm.GetOwnerDefaultTarget(casterFsmGameObject);
			if(caster == null)
			{
				Debug.LogWarning("Unable to attach aura: caster is null.");
				return;
			}

			// TransformPoint of the zero vector is simply the caster's world position.
			Vector3 position = caster.transform.TransformPoint(Vector3.zero);
			GameObject auraObject = UnityEngine.Object.Instantiate(auraPrefab, position, caster.transform.rotation) as GameObject;

			Aura aura = auraObject.GetComponent<Aura>();
			if(aura == null)
			{
				Debug.LogWarning("Unable to attach aura: aura did not contain an aura component: " + auraObject.name);
				// The spawned copy is destroyed so a useless instance does not stay in the scene.
				UnityEngine.Object.Destroy(auraObject);
				return;
			}

			FsmInt level = Fsm.GetFsmInt(PlayMakerVariable.LEVEL);
			float bonusMultiplier = UnitItemUtil.GetAbilityBonusMultiplier(level.Value);

			// Example: a multiplier of 1.2 and an auraRadius of 5 give a radius of 6, and
			// targetLayer 9 becomes the mask 1 << 9 = 512.
			aura.Activate(caster, bonusMultiplier * auraRadius.Value, 1 << targetLayer.Value);
			auraObject.transform.parent = caster.transform;
		}
	}
}
