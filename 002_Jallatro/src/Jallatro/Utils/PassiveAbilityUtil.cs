/*
 * Passive abilities that borrow an active ability's setup: InitializeAbilityFromActive copies the
 * active template's effect objects, targeting, sound and life steal into the passive ability's FSM
 * variables of the same names.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Jallatro.Utils
{
	public static class PassiveAbilityUtil
	{
		public static void InitializeAbilityFromActive(PlayMakerFSM passive, GameObject activeTemplate)
		{
			// A template without a PlayMakerFSM leaves active null, so nothing is copied and the
			// passive keeps its own values.
			PlayMakerFSM active = (activeTemplate != null) ? activeTemplate.GetComponent<PlayMakerFSM>() : null;
			if (passive == null || active == null)
			{
				Debug.LogWarning("InitializeAbilityFromActive: passive ability or active template FSM is missing.");
				return;
			}

			FsmVariables from = active.FsmVariables;
			FsmVariables to = passive.FsmVariables;

			// Each object variable is copied only when both FSMs return a variable of that name;
			// one missing on either side is skipped, and the others still copy.
			foreach (string name in new string[] { PlayMakerVariable.EXPLOSION, PlayMakerVariable.PROJECTILE_TEMPLATE, PlayMakerVariable.LAUNCHED_PFX })
			{
				FsmGameObject source = from.GetFsmGameObject(name);
				FsmGameObject target = to.GetFsmGameObject(name);
				if (source != null && target != null)
				{
					target.Value = source.Value;
				}
			}

			// The target layer is copied as the plain layer index, so the passive aims at the same
			// layer as its template.
			FsmInt sourceLayer = from.GetFsmInt(PlayMakerVariable.TARGET_LAYER);
			FsmInt targetLayer = to.GetFsmInt(PlayMakerVariable.TARGET_LAYER);
			if (sourceLayer != null && targetLayer != null)
			{
				targetLayer.Value = sourceLayer.Value;
			}

			// Copying this flag keeps the passive on the same side as the active ability: enemies
			// or allies.
			FsmBool sourceTargetsEnemies = from.GetFsmBool(PlayMakerVariable.TARGETS_ENEMIES);
			FsmBool targetTargetsEnemies = to.GetFsmBool(PlayMakerVariable.TARGETS_ENEMIES);
			if (sourceTargetsEnemies != null && targetTargetsEnemies != null)
			{
				targetTargetsEnemies.Value = sourceTargetsEnemies.Value;
			}

			FsmString sourceClip = from.GetFsmString(PlayMakerVariable.AUDIO_CLIP_NAME);
			FsmString targetClip = to.GetFsmString(PlayMakerVariable.AUDIO_CLIP_NAME);
			if (sourceClip != null && targetClip != null)
			{
				targetClip.Value = sourceClip.Value;
			}

			// The life steal percent is copied as it stands, with no scaling for the passive.
			FsmFloat sourceLifeSteal = from.GetFsmFloat(PlayMakerVariable.LIFE_STEAL_PERCENT);
			FsmFloat targetLifeSteal = to.GetFsmFloat(PlayMakerVariable.LIFE_STEAL_PERCENT);
			if (sourceLifeSteal != null && targetLifeSteal != null)
			{
				targetLifeSteal.Value = sourceLifeSteal.Value;
			}
		}
	}
}
