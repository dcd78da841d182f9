/*
 * Sets the move, attack and roll permissions on every HeroControls found in the scene. In FTUE
 * campaign levels it also sets the ability permission on every hero swap button.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
    [Tooltip("Game Controls Update")]
    public class GameControlsAction : FsmStateAction
    {
		[RequiredField]
		public FsmBool canMove;
		public FsmBool canAttack;
		public FsmBool canRoll;
		public FsmBool canActivateAbilities;

	    public GameControlsAction()
	    {
	    }

	    public override void Reset()
	    {
		    canMove = false;
		    canAttack = false;
		    canRoll = false;
            canActivateAbilities = false;
	    }

	    public override void OnEnter()
	    {
            // FindObjectsOfType returns only active loaded objects, so heroes that appear later do
            // not receive these flags.
            HeroControls[] heroes = GameObject.FindObjectsOfType<HeroControls>();
		    foreach (HeroControls hero in heroes) {
			    hero.moveAllowed = canMove.Value;
			    hero.attackAllowed = canAttack.Value;
			    hero.rollAllowed = canRoll.Value;
		    }

            // Outside FTUE campaign levels, canActivateAbilities is not used.
            if (FTUEManager.instance.IsInFTUECampaignLevel()) {
                HeroSwapButtonBehaviour[] buttons = GameObject.FindObjectsOfType<HeroSwapButtonBehaviour>();
                foreach (HeroSwapButtonBehaviour button in buttons) {
                    button.allowAbility = canActivateAbilities.Value;
                }
            }

		    Finish ();
	    }
    }
}
