/*
 * Holds two actions that set DestroyableObject.minHealth to a fixed 20, then finish.
 * BuffCurrentHero applies it to every hero listed by SwapHero.instance. BuffUnit applies it to one
 * resolved unit.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Jallatro")]
	[Tooltip("Buffs out active hero.")]
    public class BuffCurrentHero : FsmStateAction
    {
        public override void Reset()
        {
        }
       
        public override void OnEnter()
        {          
			// Without a SwapHero instance no hero is changed, but the action still finishes.
			if(SwapHero.instance)
			{
				foreach(GameObject hero in SwapHero.instance.heroes)
				{
					DestroyableObject destroyable = hero.GetComponent<DestroyableObject>();
					destroyable.minHealth = 20;
				}				
			}				

            Finish();
        }
    }

    [ActionCategory("Jallatro")]
	[Tooltip("Buffs out a given unit.")]
    public class BuffUnit : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The unit to buff.")]
        public FsmOwnerDefault fsmGameObject;

        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            GameObject targetObject = Fsm.GetOwnerDefaultTarget(fsmGameObject);

            if (targetObject != null)
            {
                DestroyableObject destroyable = targetObject.GetComponent<DestroyableObject>();
                // A unit with no DestroyableObject is skipped.
                if (destroyable != null)
                {
                    destroyable.minHealth = 20;
                }
            }

            Finish();
        }
    }
}
