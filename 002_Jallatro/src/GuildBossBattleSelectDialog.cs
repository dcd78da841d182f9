/*
 * Shows one guild boss level: its name, description, 3D boss preview, status and rewards, plus the
 * battle option that the level's state and the player's guild role allow. Populate stores the
 * entry and fills the boss, rewards and battle panels in turn, and every other method reads that
 * stored entry. The boss preview loads once; its load callback applies the level's modifiers and
 * equipment, and the status is shown a frame later. Accepting does one of two things. Owners and
 * officers on a ready level start the guild's battle. On an active level with battles left, it
 * enters a fight. A successful kickoff repopulates the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Jallatro.Constants;
using Jallatro.Data.Entry;
using UnityEngine;
using UnityEngine.UI;

public class GuildBossBattleSelectDialog : BaseDialog
{
    public UnitItemPreviewPanel bossPreview;
    public GameObject bossStatusContainer;
    public SchoolDisplayWidget bossSchoolWidget;
    public Button bossProgressInfoButton;
    public ProgressBarBehaviour bossProgressBar;
    public Text bossProgressText;
    public Text bossDescText;
    public GuildBossRewardsPanel bossRewards;
    public GameObject squadContainer;
    public GuildBossSquadPanel bossSquad;
    public Text infoText;

    /// <summary>
    /// The level shown. It is null until Populate runs and is reused by OnUnstack to redraw.
    /// </summary>
    private GuildBossLevelEntry m_entry;
    
    public override string GetDefaultTitleText()
    {
        return string.Empty;
    }

    /// <summary>
    /// Redraws from the stored entry only when the refresh flag is set.
    /// </summary>
    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate(m_entry);
        }
    }

    public void Populate(GuildBossLevelEntry entry)
    {
        m_entry = entry;

        PopulateBossPanel();
        PopulateRewardsPanel();
        PopulateBattlePanel();
    }

    private void PopulateBossPanel()
    {
        SetTitleText(m_entry.GetLocalizedLevelName());
        bossDescText.text = m_entry.GetLocalizedLevelDescription();
        
        PopulateBossPreview();
    }

    /// <summary>
    /// A later Populate, even with a different entry, keeps the model already loaded and only
    /// refreshes the status.
    /// </summary>
    private void PopulateBossPreview()
    {
        // If the preview boss is already loaded
        if (bossPreview.unit != null)
        {
            // Don't repopulate, just show current state info
            StartCoroutine(ShowBossStatus());

        }
        else
        {
            // Hide state info until the boss is loaded
            HideBossStatus();

            var bossUnitItem = m_entry.GetLeaderUnitItem();
            if (bossUnitItem != null)
            {
                // The preview plays SwapIn unless the level is won and its cooldown is still
                // running, in which case it plays Death. A won level with 0 time left plays
                // SwapIn.
                var controllerName = "SwapIn";
                if (m_entry.victory && m_entry.GetTimeLeftForLevel() > 0)
                {
                    // Only when the level is successfully conquered, but cooldown has not expired yet
                    controllerName = "Death";
                }

                // Set before bossPreview.Populate so it is in place when the model finishes
                // loading.
                bossPreview.onUnitGameObjectLoadCallback = () =>
                {
                    var bossGameObject = bossPreview.unit;
                    bossGameObject = m_entry.ApplyBossModifiers(bossGameObject, false);
                    bossGameObject = m_entry.AttachBossEquipment(bossGameObject);

                    // Show state info now, if any
                    StartCoroutine(ShowBossStatus());
                };
                bossPreview.Populate(bossUnitItem, false, controllerName);
                // The school widget is filled from the leader unit's name right away, without
                // waiting for the model.
                bossSchoolWidget.Populate(bossUnitItem.name, true);
            }
        }
    }

    private void HideBossStatus()
    {
        bossStatusContainer.SetActive(false);
    }

    /// <summary>
    /// Status layout by state: Locked and Ready show the progress bar and max HP. Active shows the
    /// progress info button plus either the conquest text or the percent left. Any other state only
    /// shows the container.
    /// </summary>
    private IEnumerator ShowBossStatus()
    {
        /*
         * Animator components seem to complain about SetActive and Apply Root
         * Motion enabled; this problem can be avoided by waiting for the next frame,
         * after the object has been instantiated (which is done in the preview)
         */
        yield return null;

        bossStatusContainer.SetActive(true);

        var state = m_entry.GetState();
        if (state == GuildBossLevelState.Locked || state == GuildBossLevelState.Ready)
        {
            HideBossProgressInfoButton();
            ShowBossProgressBar();

            var maxHitPoints = Jallatro.Utils.UnitUtil.GetMaxHitPoints(bossPreview.unit);
            // N0 with the invariant culture groups thousands with commas and drops decimals, so
            // 1234567 becomes 1,234,567 HP.
            ShowBossProgressText( maxHitPoints.ToString("N0", CultureInfo.InvariantCulture) + " HP" );
            
        }
        else if (state == GuildBossLevelState.Active)
        {
            // The info button is always shown for an active level but is clickable only once some
            // member progress exists.
            var hasProgress = m_entry.memberProgress != null && m_entry.memberProgress.Count > 0;
            ShowBossProgressInfoButton(hasProgress);

            if (m_entry.victory)
            {
                ShowBossProgressText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogLabel_ConquestComplete"));
                HideBossProgressBar();
            }
            else
            {
                // GetLevelProgressLeft is on a 0–100 scale, and the % format multiplies by 100
                // again: 42.5 becomes 0.425 and is shown as 42.5%, while 100 shows as 100%.
                var percentLeft = m_entry.GetLevelProgressLeft() / 100f;
                var percentLeftText = percentLeft.ToString("0.##%", CultureInfo.InvariantCulture);
                ShowBossProgressText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogLabel_PercentLeft", new Dictionary<string, string>
                {
                    { "percent", percentLeftText },
                }));
                
                ShowBossProgressBar();
            }
        }
    }

    private void HideBossProgressInfoButton()
    {
        bossProgressInfoButton.gameObject.SetActive(false);
    }

    private void ShowBossProgressInfoButton(bool interactable)
    {
        bossProgressInfoButton.gameObject.SetActive(true);
        bossProgressInfoButton.interactable = interactable;
    }

    private void HideBossProgressBar()
    {
        bossProgressBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// maxValue 100 matches the 0–100 scale of GetLevelProgressLeft, so the bar shows how much of
    /// the boss remains.
    /// </summary>
    private void ShowBossProgressBar()
    {
        bossProgressBar.gameObject.SetActive(true);
        bossProgressBar.maxValue = 100f;
        bossProgressBar.currentValue = m_entry.GetLevelProgressLeft();
    }

    private void HideBossProgressText()
    {
        bossProgressText.gameObject.SetActive(false);
    }

    private void ShowBossProgressText( string message)
    {
        bossProgressText.gameObject.SetActive(true);
        bossProgressText.text = message;
    }

    private void PopulateRewardsPanel()
    {
        bossRewards.Populate(m_entry);
    }

    /// <summary>
    /// Each state sets the info text, squad container and accept button together. Only two cases
    /// leave the accept button active: Ready for an owner or officer, and Active with battles left
    /// and no victory.
    /// </summary>
    private void PopulateBattlePanel()
    {
        var state = m_entry.GetState();
        if (state == GuildBossLevelState.Locked)
        {
            ShowInfoText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("GuildBossBattleSelectDialog_Locked"));
            HideSquadContainer();
            SetAcceptButtonActive(false);

        }
        else if (state == GuildBossLevelState.Ready)
        {
            if (Jallatro.Helpers.GuildHelper.instance.IsGuildOwner() || Jallatro.Helpers.GuildHelper.instance.IsGuildOfficer())
            {
                // Treats levelDuration as hours, so 24 becomes 86400 seconds for the formatter.
                var levelDurationInSeconds = m_entry.levelDuration * 3600;
                var levelDurationText = Jallatro.Utils.TimeUtil.FormatTimeRemaining(levelDurationInSeconds, 2, true, false); ;
                ShowInfoText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("GuildBossBattleSelectDialog_Ready", new Dictionary<string, string>
                {
                    { "levelDuration", levelDurationText },
                }));
                HideSquadContainer();
                SetAcceptButtonActive(true);
                SetAcceptButtonText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogLabel_Mobilize"));
            }
            else
            {
                ShowInfoText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("GuildBossBattleSelectDialog_NoPrivileges"));
                HideSquadContainer();
                SetAcceptButtonActive(false);
            }
        }
        else if (state == GuildBossLevelState.Active)
        {
            if (m_entry.victory)
            {
                var timeLeft = m_entry.GetTimeLeftForLevel();
                var cooldownText = Jallatro.Utils.TimeUtil.FormatTimeRemaining(timeLeft, 2, false, false); ;
                ShowInfoText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("GuildBossBattleSelectDialog_Complete", new Dictionary<string, string>
                {
                    { "timeLeft", cooldownText },
                }));
                HideSquadContainer();
                SetAcceptButtonActive(false);
            }
            else
            {
                var battlesLeft = m_entry.GetDailyBattlesLeft();
                // With zero or fewer daily battles left, the panel shows the time until the daily
                // reset instead of the squad.
                if (battlesLeft <= 0)
                {
                    var timeLeft = Jallatro.Helpers.GuildBossHelper.instance.GetTimeLeftToDailyBattlesReset();
                    var resetTimeText = Jallatro.Utils.TimeUtil.FormatTimeRemaining(timeLeft, 2, false, false);
                    ShowInfoText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("GuildBossBattleSelectDialog_Waiting", new Dictionary<string, string>
                    {
                        { "resetTime", resetTimeText },
                    }));
                    HideSquadContainer();
                    SetAcceptButtonActive(false);
                }
                else
                {
                    HideInfoText();
                    PopulateSquadContainer();
                    SetAcceptButtonActive(true);
                    SetAcceptButtonText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("Fight"));
                }
            }
            
        }
    }

    private void HideInfoText()
    {
        infoText.gameObject.SetActive(false);
    }

    private void ShowInfoText( string message )
    {
        infoText.gameObject.SetActive(true);
        infoText.text = message;
    }

    private void HideSquadContainer()
    {
        squadContainer.SetActive(false);
    }

    private void PopulateSquadContainer()
    {
        squadContainer.SetActive(true);
        bossSquad.Populate();
    }

    /// <summary>
    /// Stacks the progress dialog over this one, using the same entry.
    /// </summary>
    public void OnProgressInfoButtonClick()
    {
        var dialog = DialogManager.instance.StackDialog<GuildBossProgressDialog>(true);
        dialog.Populate(m_entry);
    }

    /// <summary>
    /// Re-checks state, role and battles left at click time, so a click that no longer matches the
    /// panel does nothing.
    /// </summary>
    public override void OnAcceptButtonClick()
    {
        var levelState = m_entry.GetState();
        if (levelState == GuildBossLevelState.Ready)
        {
            if (Jallatro.Helpers.GuildHelper.instance.IsGuildOwner() || Jallatro.Helpers.GuildHelper.instance.IsGuildOfficer())
            {
                // Selectables stay disabled while the kickoff request is pending, which blocks
                // repeated taps; OnKickoffSuccess turns them back on.
                DisableAllSelectableComponents(true, true);
                Jallatro.Helpers.GuildBossHelper.instance.KickoffGuildBossBattle(m_entry, OnKickoffSuccess);
            }
        }
        else if (levelState == GuildBossLevelState.Active)
        {
            var battlesLeft = m_entry.GetDailyBattlesLeft();
            if (!m_entry.victory && battlesLeft > 0)
            {
                MonoBehaviourSingleton<AssaultTransitionManager>.instance.StartGuildBossBattle(m_entry);
            }
        }
    }

    /// <summary>
    /// Re-enables input, redraws from the entry the kickoff returned, and sets the base dialog's
    /// m_refreshDialogOnBack flag.
    /// </summary>
    private void OnKickoffSuccess( GuildBossLevelEntry entry )
    {
        ReenableSelectableComponents();
        Populate(entry);
        m_refreshDialogOnBack = true;
    }
}
