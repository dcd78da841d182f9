/*
 * Tells BattleManager's singleton that the battle was won or lost, based on the victory flag, then
 * finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
	[ActionCategory("Jallatro")]
	public class VictoryBadgeAction : FsmStateAction {
		
		public FsmBool victory = false;

		public override void OnEnter() {
            if (victory.Value) {
                BattleManager.instance.OnVictory();
            } else {
                BattleManager.instance.OnDefeat();
            }

            Finish();
        }
    }
}
