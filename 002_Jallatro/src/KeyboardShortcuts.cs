/*
 * Each frame, polls released keys and runs the matching game shortcut. Escape and joystick button
 * 7 are handled even while a dialog is open; the M (mute) and F (FPS counter) toggles are skipped
 * while one is showing. Escape acts only after FTUEManager reports all basic FTUEs done and none
 * active. In a running battle it pauses game time and asks to leave; in the city scene it leaves
 * design mode, closes the top dialog, or asks to quit. Both answers to the battle prompt remove
 * that pause, and the two toggles save their new state to LocalStorage.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class KeyboardShortcuts : MonoBehaviour
{
    private void Update()
    {
        try
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                this.OnEscapeKeyUp();
            }
            if (Input.GetKeyUp(KeyCode.Joystick1Button7))
            {
                this.OnMenuKeyUp();
            }

            // Unity's object truthiness treats a destroyed DialogManager as absent. The Escape and
            // menu checks run above this point, so they can still close or act on an open dialog.
            bool isDialogOpen = DialogManager.instance && DialogManager.instance.currentDialog;
            if (isDialogOpen)
            {
                return;
            }

            if (Input.GetKeyUp(KeyCode.M))
            {
                this.ToggleMute();
            }
            if (Input.GetKeyUp(KeyCode.F))
            {
                this.ToggleFPSCounter();
            }
        } catch (Exception e)
        {
            // Exceptions are logged as warnings instead of rethrown, so shortcuts keep being
            // polled on later frames.
            Debug.LogWarning("Exception with KeyboardShortcuts. Usually not a big deal: " + e);
        }
    }

    private void OnEscapeKeyUp()
    {
        if (DialogManager.instance == null ||
            !MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone() ||
            MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive())
        {
            return;
        }

        var sceneController = GameHelper.GetSceneController();
        if (sceneController == null)
        {
            return;
        }
        
        switch(sceneController)
        {
            case AssaultSceneController _:
                // The prompt opens only during an active battle that is not already under
                // PAUSE_GAME, so repeated Escape presses don't stack prompts.
                if (BattleManager.instance != null &&
                    BattleManager.instance.isBattleActive &&
                    MonoBehaviourSingleton<TimeScaleManager>.instance.activeGameMutex != Jallatro.Constants.TimeScaleID.PAUSE_GAME)
                {
                    // Game time is scaled to 0 before the prompt opens. OnAcceptExitBattle and
                    // OnCancelExitBattle each remove this PAUSE_GAME entry, so both must stay
                    // wired to the dialog.
                    MonoBehaviourSingleton<TimeScaleManager>.instance.AddGameTimeScale(Jallatro.Constants.TimeScaleID.PAUSE_GAME, 0f);
                    DialogHelper.DisplayConfirm(
                        Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText("ExitBattle", "ConfirmTitle_"),
                        Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText("ExitBattle", "ConfirmMessage_"),
                        OnAcceptExitBattle,
                        OnCancelExitBattle,
                        null,
                        null,
                        "Accept",
                        "Cancel"
                    );
                }
                break;
            // The when clause sends EditLevelSceneController to default even if it derives from
            // UserCitySceneController, so Escape does nothing in that scene.
            case UserCitySceneController _ when !(sceneController is EditLevelSceneController):
                var _sceneController = (sceneController as UserCitySceneController);
                // Design mode is checked first, then an open dialog, and only then the quit
                // prompt, so each press backs out one layer.
                if (_sceneController.isDesignMode)
                {
                    _sceneController.OnAcceptOrCancel(false);
                }
                else if (DialogManager.instance.currentDialog != null)
                {
                    DialogManager.instance.currentDialog.OnBackButtonClick();
                }
                else
                {
                    DialogHelper.DisplayConfirm(
                        Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText("ExitGame", "ConfirmTitle_"),
                        Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText("ExitGame", "ConfirmMessage_"),
                        OnAcceptExitGame,
                        null
                    );
                }
                break;
            default:
                break;
        }
    }

    private void OnAcceptExitBattle()
    {
        MonoBehaviourSingleton<TimeScaleManager>.instance.RemoveGameTimeScale(Jallatro.Constants.TimeScaleID.PAUSE_GAME);
        // Removes the PAUSE_GAME entry added by OnEscapeKeyUp before loading user_city.
        UltraLoadManager.LoadLevel("user_city");
    }
    private void OnCancelExitBattle()
    {
        MonoBehaviourSingleton<TimeScaleManager>.instance.RemoveGameTimeScale(Jallatro.Constants.TimeScaleID.PAUSE_GAME);
    }
    private void OnAcceptExitGame()
    {
        Application.Quit();
    }
    /// <summary>
    /// Opens settings through the HUD only in the city scene, with the same
    /// EditLevelSceneController exclusion. Unlike Escape, there is no FTUE check here.
    /// </summary>
    private void OnMenuKeyUp()
    {
        var sceneController = GameHelper.GetSceneController();
        if (sceneController == null)
        {
            return;
        }

        switch(sceneController)
        {
            case UserCitySceneController _ when !(sceneController is EditLevelSceneController):
                if (HUDManager.instance != null)
                {
                    HUDManager.instance.OnSettingsButtonClick();
                }
                break;
            default:
                break;
        }
    }

    private void ToggleMute()
    {
        // The new state is the opposite of UltraSoundManager's current isMuted flag, and it is
        // saved under MUTED.
        if (MonoBehaviourSingleton<UltraSoundManager>.instance.isMuted)
        {
            MonoBehaviourSingleton<UltraSoundManager>.instance.UnMuteAll();
            LocalStorage.Set(LocalStorageConstants.MUTED, false, true);
        } else {
            MonoBehaviourSingleton<UltraSoundManager>.instance.MuteAll();
            LocalStorage.Set(LocalStorageConstants.MUTED, true, true);
        }
    }

    private void ToggleFPSCounter()
    {
        // Whether an FPSCounter component is present on the game manager object is the toggle
        // state. Adding the component shows the counter and Destroy removes it; the result is
        // saved under FPS_COUNTER.
        var fpsCounterComponent = GameHelper.GetGameManager().GetComponent<graphics.FPSCounter>();
        if (fpsCounterComponent == null)
        {
            GameHelper.GetGameManager().AddComponent<graphics.FPSCounter>();
            LocalStorage.Set(LocalStorageConstants.FPS_COUNTER, true, true);
        }
        else
        {
            Destroy(fpsCounterComponent);
            LocalStorage.Set(LocalStorageConstants.FPS_COUNTER, false, true);
        }
    }

    private void GrantSpellPoints(int amount, int layer)
    {
    }

    private void GrantHitPoints(int amount, int layer)
    {
    }

    private void IncreaseAttackDamageInLayer(float amount, int layer)
    {
    }

    private void KillCurrentHero()
    {
    }

    private void DestroyAllEnemies()
    {
    }

    private void SaveCity()
    {
    }
}
