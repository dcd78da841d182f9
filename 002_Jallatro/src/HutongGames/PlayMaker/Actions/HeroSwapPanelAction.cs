using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Shows or hides the hero swap panel.
    /// </summary>
    [ActionCategory("Jallatro")]
    public class HeroSwapPanelAction : FsmStateAction
    {
        public FsmBool showPanel;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            if(HUDManager.instance != null)
            {
                if(showPanel.Value == true)
                {
                    HUDManager.instance.ShowHeroSwapButtons();
                }
                else
                {
                    HUDManager.instance.HideHeroSwapButtons();
                }
            }

            Finish();
        }
    }
}
