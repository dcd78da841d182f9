using System.Collections;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

/**
* A menu item for the guild boss grid that activates a battle.
* The item can vary in its appearance based on state
*/
public class GuildBossMenuItem : MonoBehaviour
{
    /// <summary>
    /// Button component
    /// </summary>
    public Button gridButton;
    /// <summary>
    /// Level name text
    /// </summary>
    public Text levelNameText;
    /// <summary>
    /// The unit level name item
    /// </summary>
    public ExperientialItemSummaryGridItem leaderIcon;
    /// <summary>
    /// Lock icon image
    /// </summary>
    public GameObject lockIcon;
    /// <summary>
    /// Time left container
    /// </summary>
    public GameObject timeLeftContainer;
    /// <summary>
    /// Time left text
    /// </summary>
    public Text timeLeftText;
    /// <summary>
    /// The large message panel
    /// </summary>
    public Text largeText;
    /// <summary>
    /// The progress panel text
    /// </summary>
    public Text progressText;
    /// <summary>
    /// The progress bar
    /// </summary>
    public ProgressBarBehaviour progressBar;
    /// <summary>
    /// The level entry instance
    /// </summary>
    private GuildBossLevelEntry m_entry;

    protected void Awake()
    {
        StartCoroutine(RefreshEverySecond());
    }
    protected void OnDestroy()
    {
        StopCoroutine(RefreshEverySecond());
    }
    /// <summary>
    /// Called every second to refresh the timers
    /// </summary>
    private IEnumerator RefreshEverySecond()
    {
        while (true)
        {
            if (m_entry != null)
            {
                PopulateIconPanel();
                PopulateInfoPanel();
            }
            yield return new WaitForSeconds((float)1);
        }
    }

    /// <summary>
    /// Populates the grid item with the data
    /// </summary>
    /// <param name="entry">Level Entry instance for the grid item</param>
    public void Populate(GuildBossLevelEntry entry)
    {
        m_entry = entry;

        // populate level name
        levelNameText.text = m_entry.GetLocalizedLevelName();

        PopulateIconPanel();
        PopulateInfoPanel();
    }

    /// <summary>
    /// Show different icons in the left panel
    /// </summary>
    private void PopulateIconPanel()
    {
        // get the state of the level
        GuildBossLevelState state = m_entry.GetState();

        HideLockIcon();
        ShowLeaderIcon();
        if (state == GuildBossLevelState.Locked)
        {
            // set interactable state of the button
            gridButton.interactable = false;

            // turn off the time left
            HideTimeLeftContainer();
        }
        else if (state == GuildBossLevelState.Ready)
        {
            // set interactable state of the button
            gridButton.interactable = true;
            
            // hide time left
            HideTimeLeftContainer();
        }
        else if (state == GuildBossLevelState.Active)
        {
            // set interactable state of the button
            gridButton.interactable = true;
            
            // show the time left
            ShowTimeLeftContainer();
        }
    }

    private void HideLockIcon()
    {
        lockIcon.SetActive(false);
    }
    private void ShowLockIcon()
    {
        lockIcon.SetActive(true);
    }

    private void HideLeaderIcon()
    {
        leaderIcon.gameObject.SetActive(false);
    }
    private void ShowLeaderIcon()
    {
        leaderIcon.gameObject.SetActive(true);

        UnitItemModel unitModel = m_entry.GetLeaderUnitItem();
        leaderIcon.Populate(unitModel.name, unitModel.rank, unitModel.level);
    }

    private void HideTimeLeftContainer()
    {
        timeLeftContainer.gameObject.SetActive(false);
    }
    private void ShowTimeLeftContainer()
    {
        timeLeftContainer.gameObject.SetActive(true);

        // populate time left
        int seconds = m_entry.GetTimeLeftForLevel();
        timeLeftText.text = TimeUtil.FormatTimeRemaining(seconds, 2, true, false);
    }


    /// <summary>
    /// Populate the info panel on the right based on state
    /// </summary>
    private void PopulateInfoPanel()
    {
        // get the state of the level
        GuildBossLevelState state = m_entry.GetState();
        if (state == GuildBossLevelState.Locked)
        {
            // get required level name
            Dictionary<string, string> text = new Dictionary<string, string>();
            string prereqLevelName = PrerequisiteHelper.instance.GetGuildBossLevelCompletedPrerequisiteLevelName(m_entry.prereqs);
            GuildBossLevelEntry prereqEntry = GuildBossHelper.instance.GetLevelEntry(prereqLevelName);
            if (prereqEntry != null)
            {
                text.Add("levelName", prereqEntry.GetLocalizedLevelName());
            }

            ShowLargeText(LocalizationHelper.Instance.GetText("GuildBossMenuItem_Locked", text));
            HideProgressText();
            HideProgressBar();
        }
        else if (state == GuildBossLevelState.Ready)
        {
            ShowLargeText(LocalizationHelper.Instance.GetText("GuildBossMenuItem_Ready"));
            HideProgressText();
            HideProgressBar();
        }
        else if (state == GuildBossLevelState.Active)
        {
            HideLargeText();

            if (m_entry.victory)
            {
                // battle has been completed
                ShowProgressText(LocalizationHelper.Instance.GetText("GuildBossMenuItem_Complete"));    
                HideProgressBar();
            }
            else
            {
                // populate battles left or time left
                int battlesLeft = m_entry.GetDailyBattlesLeft();
                string message = string.Empty;
                Dictionary<string, string> text = new Dictionary<string, string>();
                
                if (battlesLeft <= 0)
                {
                    message = "GuildBossMenuItem_Waiting";

                    int timeLeft = GuildBossHelper.instance.GetTimeLeftToDailyBattlesReset();
                    text.Add("timeLeft", TimeUtil.FormatTimeRemaining(timeLeft, 2, false));
                } 
                else
                {
                    message = "GuildBossMenuItem_Active";

                    text.Add("battlesLeft", battlesLeft.ToString());
                }
                ShowProgressText(LocalizationHelper.Instance.GetText(message, text));

                ShowProgressBar();
            }
        }
    }

    private void HideLargeText()
    {
        largeText.gameObject.SetActive(false);
    }
    private void ShowLargeText(string message)
    {
        largeText.gameObject.SetActive(true);

        largeText.text = message;
    }

    private void HideProgressText()
    {
        progressText.gameObject.SetActive(false);
    }
    private void ShowProgressText(string message)
    {
        progressText.gameObject.SetActive(true);

        progressText.text = message;
    }

    private void HideProgressBar()
    {
        progressBar.gameObject.SetActive(false);
    }
    private void ShowProgressBar()
    {
        progressBar.gameObject.SetActive(true);

        // adjust the way the progress bar text is displayed (use passed in text)
        ProgressBarBehaviour.TextFormatDelegate formatter = delegate(ProgressBarBehaviour pb)
        {
            float progress = pb.currentValue / (float)100;
            string progressAmount = progress.ToString("0.##%", System.Globalization.CultureInfo.InvariantCulture);
            return LocalizationHelper.Instance.GetText("DialogLabel_PercentLeft", new Dictionary<string, string>() {
                { "percent", progressAmount }
            });
        };
        progressBar.textFormatter = formatter;

        // set the max value for the progress bar
        progressBar.maxValue = 100;
        progressBar.currentValue = m_entry.GetLevelProgressLeft();
    }

    // Event hooks

    /// <summary>
    /// Show the level description and start battle
    /// </summary>
    public void OnClick()
    {
        if (m_entry != null && m_entry.GetState() != GuildBossLevelState.Locked)
        {
            GuildBossBattleSelectDialog dialog = DialogManager.instance.StackDialog<GuildBossBattleSelectDialog>();
            dialog.Populate(m_entry);

            GuildHelper.instance.TrackNavAction("guild_conquest_level_" + m_entry.levelName, "tap");
        }
    }
}
