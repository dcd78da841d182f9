/*
 * Shows a timed gacha box offer with a countdown and a browsable preview of the box's rewards. The
 * config overload of Populate stores the box config and idle action, then hands the dialog to
 * GachaBoxManager. The string overload reads config.name, so config must already be set when it
 * runs. Update refreshes the countdown once per real-time second while a config is set. Accept,
 * back and close each log an analytics nav action, run the base behaviour, report to
 * GachaBoxManager and then complete the idle action, in that order.
 */
using System;
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;
using System.Linq;

public class GachaBoxWelcomeDialog : ItemPreviewDialog
{
    public Image image;
    public Text messageText;
    public Text timerText;
    public Button cancelButton;

    public GachaBoxConfig config { get; private set; }
    public IdleAction idleAction { get; private set; }
    
    /// <summary>
    /// Real-time timestamp of the last countdown refresh. It starts at 0, so the first refresh
    /// waits until more than one second has passed since startup.
    /// </summary>
    private float m_lastUpdateTime;
    private int m_lastActivationTimestamp;
    public string subNavElementName { get; private set; }
    public string navActionContent { get; private set; }
    /// <summary>
    /// Name of the reward now previewed. OnClickNextGachaReward compares against it so the same
    /// item is not shown twice in a row.
    /// </summary>
    private string m_lastRenderedItem = string.Empty;
    private GachaBoxEntry m_gachaBoxEntry;
    /// <summary>
    /// Position in boxItems of the previewed item. -1 means the box's own reward is shown, so the
    /// next click moves to index 0.
    /// </summary>
    private int m_index;
    
    /// <summary>
    /// Uses realtimeSinceStartup, which ignores Time.timeScale, so the countdown keeps ticking
    /// while the game is paused or slowed.
    /// </summary>
    protected void Update()
    {
        if (config != null)
        {
            var time = Time.realtimeSinceStartup;
            if (time > m_lastUpdateTime + 1.0f)
            {
                m_lastUpdateTime = time;
                RefreshTimer();
            }
        }
    }

    private void TrackNavAction(string result)
    {
        Jallatro.Helpers.AnalyticsHelper.TrackNavAction("Gacha Welcome Screen", GetType().ToString(), subNavElementName, result, navActionContent);
    }

    private void OnActionComplete()
    {
        if (idleAction != null)
        {
            idleAction.OnActionComplete();
        }
    }

    public override string GetDefaultTitleText()
    {
        return string.Empty;
    }
    
    public override void OnAcceptButtonClick()
    {
        TrackNavAction("clicked");
        base.OnAcceptButtonClick();
        MonoBehaviourSingleton<GachaBoxManager>.instance.OnWelcomeDialogAccept(this);
       
        OnActionComplete();
    }
    
    public override void OnBackButtonClick()
    {
        TrackNavAction("dismissed");
        base.OnBackButtonClick();  
        
        MonoBehaviourSingleton<GachaBoxManager>.instance.OnWelcomeDialogCancel(this);
      
        OnActionComplete();
    }
    
    public override void OnCloseButtonClick()
    {
        TrackNavAction("dismissed");
        base.OnCloseButtonClick();
        
        MonoBehaviourSingleton<GachaBoxManager>.instance.OnWelcomeDialogCancel(this);
        
        OnActionComplete();
    }
    
    /// <summary>
    /// Completes the idle action on any close, including closes that do not come through the button
    /// handlers.
    /// </summary>
    protected override void OnClosed()
    {
        base.OnClosed();
        OnActionComplete();
    }
    
    public void Populate(GachaBoxConfig config, IdleAction idleAction = null)
    {
        this.config = config;
        this.idleAction = idleAction;
        
        MonoBehaviourSingleton<GachaBoxManager>.instance.PopulateWelcomeDialog(this);
        
        TrackNavAction("impression");
    }
    
    /// <summary>
    /// Fills the title, image, message and optional accept label. It then loads the box entry and
    /// previews the box's reward, with the index reset to -1.
    /// </summary>
    public void Populate(string title, string imagePath, string message, string accept = null, string subNavElementName = "", string navActionContent = null)
    {
        this.subNavElementName = subNavElementName;
        this.navActionContent = navActionContent;
     
        SetTitleText(title);
        if (image)
        {
            image.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite(imagePath);
        }
        if (messageText)
        {
            messageText.text = message;
        }
        
        // A custom accept label replaces the default: the LocalizeText component on the label is
        // destroyed after the text is set, and Destroy takes effect at the end of the frame.
        if (!string.IsNullOrEmpty(accept))
        {
            SetAcceptButtonText(accept);
            if (acceptButtonText)
            {
                var localizeComponent = Jallatro.Utils.GameObjectUtil.GetComponent<LocalizeText>(acceptButtonText.gameObject, true);
                if (localizeComponent)
                {
                    Destroy(localizeComponent);
                }
            }
        }
        
        m_gachaBoxEntry = MonoBehaviourSingleton<GachaBoxManager>.instance.GetGachaBoxEntryByName(config.name);
        m_index = -1;
        RenderBoxReward();
    }
    
    private void RenderBoxReward()
    {
        var rewardItem = MonoBehaviourSingleton<GachaBoxManager>.instance.GetBoxRewardItem(config.name);
        RenderReward(rewardItem);
    }

    /// <summary>
    /// A null reward item renders nothing and leaves m_lastRenderedItem unchanged. Otherwise the
    /// item is previewed at its maximum rank.
    /// </summary>
    private void RenderReward(Jallatro.Data.Models.ExperientialItemModel rewardItem)
    {
        if (rewardItem != null)
        {
            string itemName = rewardItem.name;
            int maxRank = Jallatro.Utils.ExperientialItemUtil.GetMaxRank(itemName);

            Populate(itemName, maxRank);
            m_lastRenderedItem = itemName;
        }
    }

    /// <summary>
    /// Advances to the next box item whose reward differs from the one shown, skipping duplicates;
    /// passing the end shows the box reward and resets the index to -1. Example with three items
    /// and m_index 0: the click moves to 1. If item 1 repeats the shown reward, it moves to 2 and
    /// renders that. The next click reaches 3, which is past the end.
    /// </summary>
    public void OnClickNextGachaReward()
    {
        if (m_gachaBoxEntry != null && !ReferenceEquals(m_gachaBoxEntry.boxItems, null) && m_gachaBoxEntry.boxItems.Count > 0)
        {
            m_index++;
            int limitCheck = 100;
            // limitCheck counts from 100 down to 0, bounding the loop at 101 passes even if every
            // item shares the same reward name.
            while (limitCheck-- >= 0)
            {
                if (m_index >= m_gachaBoxEntry.boxItems.Count)
                {
                    m_index = -1;
                    RenderBoxReward();
                    break;
                }
                
                var item = m_gachaBoxEntry.boxItems.ElementAt(m_index).Value;
                var rewardItem = item.GetRewardItem();
                if (rewardItem.name != m_lastRenderedItem)
                {
                    RenderReward(rewardItem);
                    break;
                }
                else
                {
                    m_index++;
                }
            }
        }
    }
    
    /// <summary>
    /// int.MaxValue means no deadline and hides the timer. A positive value shows the formatted
    /// time left. Zero or below leaves the timer as it was.
    /// </summary>
    private void RefreshTimer()
    {
        var timeRemaining = MonoBehaviourSingleton<GachaBoxManager>.instance.GetTimeRemaining(this);
        if (timeRemaining > 0)
        {
            if (timeRemaining != int.MaxValue)
            {
                if (timerText != null)
                {
                    var timeRemainingStr = Jallatro.Utils.TimeUtil.FormatTimeRemaining(timeRemaining, 2, false, false); ;
                    timerText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("PurchaseTimeLeft", new System.Collections.Generic.Dictionary<string, string> { { "timeLeft", timeRemainingStr } });
                    timerText.gameObject.SetActive(true);
                }
            }
            else if (timerText != null)
            {
                timerText.gameObject.SetActive(false);
            }
        }
    }
}
