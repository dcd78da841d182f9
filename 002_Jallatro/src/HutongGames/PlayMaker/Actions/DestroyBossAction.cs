/*
 * Asks the battle manager singleton to destroy the boss while keeping its spawns, then finishes at
 * once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    public class DestroyBossAction : FsmStateAction
    {
	    public DestroyBossAction()
	    {
	    }

	    public override void OnEnter()
	    {
            BattleManager.instance.DestroyBossAndKeepSpawns();
            Finish();
	    }
    }
}
