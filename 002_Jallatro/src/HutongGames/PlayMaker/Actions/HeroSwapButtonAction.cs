/*
 * Applies per-slot settings to the HUD's hero swap buttons, finding each one by the child name
 * HeroSwapButton_ plus its slot index. The hiddenSlots array drives the loop, so its length
 * decides how many slots are visited. The interactive, pulse and helper arrays are read only at
 * the indices they cover. For each button found, it sets visibility, the interactivity flag, a
 * looping scale pulse and an ability helper display.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Configures the hero swap buttons.
    /// </summary>
    [ActionCategory("Jallatro")]
    public class HeroSwapButtonAction : FsmStateAction
    {
        /// <summary>
        /// Its length sets how many slots are visited; a true entry deactivates that button.
        /// </summary>
        public FsmBool[] hiddenSlots;
        public FsmBool[] interactiveSlots;
        public FsmBool[] pulseSlots;
        /// <summary>
        /// Only true entries touch the button's Ability child; false entries leave it as it is.
        /// </summary>
        public FsmBool[] abilityHelpers;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
        public override void Reset()
        {
            // Only hiddenSlots is cleared; the other three arrays keep their contents.
            hiddenSlots = null;
        }

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            // Shared index into all four arrays and into the button name. It advances for every
            // entry even when no button is found, so slots never shift.
            int currentIndex = 0;
            GameObject heroButtons = HUDManager.instance.GetHeroSwapButtons();

            if (heroButtons == null)
            {
                Debug.LogWarning("HeroSwapButtons not found.");
                Finish();
                return;
            }

            foreach (FsmBool bHiddenSlot in hiddenSlots) {
                // For index 2 this looks for a child named HeroSwapButton_2; if it is missing,
                // every setting for that slot is skipped.
                Transform heroButton = heroButtons.transform.Find("HeroSwapButton_" + currentIndex);
                if (heroButton != null)
                {
                    heroButton.gameObject.SetActive(bHiddenSlot.Value == false);
                    if (currentIndex < interactiveSlots.Length)
                    {
                        FsmBool interactive = interactiveSlots[currentIndex];
                        HeroSwapButtonBehaviour behaviour = heroButton.GetComponent<HeroSwapButtonBehaviour>();
                        if (behaviour != null)
                        {
                            behaviour.allowInteractibility = interactive.Value;
                        }
                    }
                    if (currentIndex < pulseSlots.Length)
                    {
                        FsmBool pulseableValue = pulseSlots[currentIndex];
                        HeroSwapButtonBehaviour behaviour = heroButton.GetComponent<HeroSwapButtonBehaviour>();
                        if (behaviour != null)
                        {
                            RectTransform rect = behaviour.GetComponent<RectTransform> ();
                            if (pulseableValue.Value)
                            {
                                // Cancelling earlier tweens and resetting the scale first keeps
                                // repeated entries from stacking pulses or starting from an
                                // enlarged size.
                                LeanTween.cancel(behaviour.gameObject);
                                rect.localScale = Vector3.one;
                                // Ping-pongs between scale 1 and 1.3 every 0.5 s, driven by real
                                // time rather than scaled game time.
                                LeanTween.scale(rect, Vector3.one * 1.3f, 0.5f)
                                    .setEase(LeanTweenType.easeOutBack)
                                    .setLoopType(LeanTweenType.pingPong)
                                    .setUseEstimatedTime(true);
                            }
                            else
                            {
                                LeanTween.cancel(behaviour.gameObject);
                                rect.localScale = Vector3.one;
                            }
                        }
                    }
                    if (currentIndex < abilityHelpers.Length)
                    {
                        Transform ability = heroButton.transform.Find("Ability");
                        if (ability && abilityHelpers[currentIndex].Value)
                        {
                            DisplayGUIOnActive display = GameObjectUtil.GetOrCreateComponent<DisplayGUIOnActive>(ability.gameObject);
                            display.position = new Vector3(0, 160, 0);
                            display.rotation = new Vector3(0, 0, 270);
                            display.delay = 2f;
                        }
                    }
                }
                currentIndex++;
            }

            Finish();
        }
    }
}
