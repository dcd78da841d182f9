/*
 * Shows one guild member's row in a guild boss progress grid: the member's name, coloured to mark
 * the local user, and a progress bar whose label reports a percentage and a battle count. Populate
 * runs both steps. The bar is scaled against the highestProgress value passed in, so a row whose
 * progress equals it shows a full bar.
 */
using System.Globalization;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

// Objects in GuildBossProgressGrid
public class GuildBossProgressGridItem : MonoBehaviour
{
    /// <summary>
    /// Player username text
    /// </summary>
    public Text usernameText;
    /// <summary>
    /// User progress/battles bar
    /// </summary>
    public ProgressBarBehaviour progressBar;
    
    public void Populate(string userId, float userProgress, float highestProgress, int userBattleCount)
    {
        // Populate username
        ShowUsername(userId);

        // Populate user stats
        ShowProgress(userProgress, highestProgress, userBattleCount);
    }

    private void ShowUsername(string userId)
    {
        GuildMemberInfoModel guildMember = GuildHelper.instance.GetGuildMember(userId);
        // When the id does not resolve to a guild member, the row shows a placeholder name in the
        // default colour.
        if (guildMember == null)
        {
            // blank case
            usernameText.text = "???";
            usernameText.color = GuildColors.USERNAME_DEFAULT;
        }
        else
        {
            string username = guildMember.username;
            usernameText.text = username;

            // Matching the local user's id picks the self colour so the player can spot their own
            // row; all other members get the default colour.
            if (UserHelper.instance.GetUserId() == guildMember.objectId)
            {
                usernameText.color = GuildColors.USERNAME_SELF;
            }
            else
            {
                usernameText.color = GuildColors.USERNAME_DEFAULT;
            }
        }
    }

    private void ShowProgress(float userProgress, float highestProgress, int userBattleCount)
    {
        // adjust the way the progress bar text is displayed (use passed in text)
        ProgressBarBehaviour.TextFormatDelegate formatter = delegate(ProgressBarBehaviour pb)
        {
            // The singular key is used only for exactly one battle; zero and every other count use
            // the plural key.
            string messageKey = userBattleCount == 1 ? "GuildBossProgressGridItem_PercentBattle" : "GuildBossProgressGridItem_PercentBattles";
            
            // currentValue is divided by 100 and then formatted with a percent pattern, which
            // multiplies by 100 again. A value of 42.5 becomes 0.425 and shows as 42.5%. The
            // invariant culture keeps the decimal point fixed across locales.
            float progress = pb.currentValue / (float)100;
            string progressAmount = progress.ToString("0.##%", CultureInfo.InvariantCulture);
            string userBattleCountText = userBattleCount.ToString();
            Dictionary<string, string> text = new Dictionary<string, string>() {
                { "percent", progressAmount },
                { "count", userBattleCountText }
            };
            return LocalizationHelper.Instance.GetText(messageKey, text);
        };
        // The formatter captures userBattleCount, so the label keeps this count until Populate
        // installs a new formatter.
        progressBar.textFormatter = formatter;

        // set the max value for the progress bar
        progressBar.maxValue = highestProgress;
        progressBar.currentValue = userProgress;
    }
}
