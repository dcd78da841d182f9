/*
 * Renders one guild chat entry. Ordinary chat shows the sender name and the raw text, tinted by
 * pending, self or owner status. System entries hide the name and build a localized sentence from
 * the entry type, reading a JSON payload from the message field for some types. A pending flag
 * swaps the timestamp for an ellipsis, and setting the pending property repopulates from the
 * stored model. While resize listeners are subscribed, Update compares the item's height each
 * frame with the last recorded height, and Populate records the height when it finishes.
 */
using System;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

// Chat items listed in GuildChatDialog
public class GuildChatGridItem : MonoBehaviour
{
    public Text timestampText;
    public Text usernameText;
    public Text messageText;

    /// <summary>
    /// Last height recorded by Update or Populate; each frame's height is compared against it to
    /// detect a size change.
    /// </summary>
    protected float m_previousHeight = 0f;

	protected Boolean m_pending = false;

    /// <summary>
    /// Resize listeners receive this item whenever Update sees its height differ from the last
    /// recorded value.
    /// </summary>
    public delegate void OnResize(GuildChatGridItem chatGridItem);
    public event OnResize OnResizeListeners;
    #region Public getters
	public GuildChatModel guildChat { get; private set; }

	public Boolean pending
	{
		get {
			return m_pending;
		}

		// Setting the flag reruns Populate with the current model, so the timestamp and message
		// colour follow the new pending state.
		set {
			this.m_pending = value;
			this.Populate(guildChat, this.m_pending);
		}
	}
    #endregion
    private void Update()
    {
        // The height check runs only while someone is subscribed; otherwise nothing is compared
        // until Populate records the height again.
        if (OnResizeListeners != null)
        {
            float currentHeight = UIUtil.GetSizeDelta(gameObject).y;
            if (currentHeight != m_previousHeight)
            {
                m_previousHeight = currentHeight;
                OnResizeListeners(this);
            }   
        }
    }

    public void HideBackground()
    {
        Image bg = GetComponent<Image>();
        // Only this object's Image is disabled; child graphics keep drawing. Nothing happens if no
        // Image is attached.
        if (bg) bg.enabled = false;
    }

    public void Populate(GuildChatModel guildChatModel, Boolean pending = false)
    {
        guildChat = guildChatModel;
		this.m_pending = pending;
        if (guildChat != null)
        {
            // populate owner icon
            GuildMemberInfoModel guildMember = GuildHelper.instance.GetGuildMember(guildChat.senderObjectId);
            // isOwner is false when the sender is not found among the guild members, so that
            // sender's chat uses the default colour unless it is the local user's own.
            bool isOwner = (guildMember != null && guildMember.guildRole == GuildMemberRole.Owner);

			// populate self colors
			bool isSelf = (UserHelper.instance.GetUserId () == guildChat.senderObjectId);
			// For the local user, the current username is used rather than the name stored with
			// the message.
			string senderUsername = isSelf ? UserHelper.instance.GetUsername () : guildChat.senderUsername;

            // populate timestamp
            if (timestampText)
            {
                this.timestampText.text = m_pending ? "..." : TimeUtil.GetLocalizedDateTime(guildChat.timestamp);
            }

            // populate username
            if (usernameText)
            {
                // Only GuildChatType.None is ordinary chat. Every other type is a system event and
                // hides the username object.
                if (guildChat.type == GuildChatType.None)
                {
                    this.usernameText.text = senderUsername;
                    this.usernameText.color = GuildHelper.instance.GetGuildMemberNameColor(guildMember);
                }
                else
                {
                    // hide the username
                    this.usernameText.gameObject.SetActive(false);
                }
            }

            // populate message
            if (messageText)
            {
                if (guildChat.type == GuildChatType.None)
                {
					// Colour precedence is pending, then self, then owner, then default. A pending
					// message from the owner uses the pending colour.
					if (this.m_pending) {
						// chat text for chat messages that are still waiting to be confirmed
						this.messageText.color = GuildColors.CHAT_MESSAGE_PENDING;
					}
					else if (isSelf) {
						// chat text for chat messages from self
						this.messageText.color = GuildColors.CHAT_MESSAGE_SELF;
					}
					else if (isOwner) {
						// chat text for chat messages from guild owner
						this.messageText.color = GuildColors.CHAT_MESSAGE_OWNER;
					}
					else {
						// chat text for chat messages from anyone else
						this.messageText.color = GuildColors.CHAT_MESSAGE_DEFAULT;
					}

                    // display raw message, no conversion
                    this.messageText.text = guildChat.message;
                }
                else
                {
                    // message text is based on type
                    Dictionary<string, string> messageData = new Dictionary<string, string>() {
                        { "username", senderUsername }
                    };
					// Stays empty for unhandled types and for boss entries whose level cannot be
					// resolved, which leaves the message text blank.
					string messageLocalizedText = string.Empty;
                    switch (guildChat.type)
                    {
                        case GuildChatType.GuildMemberMockAttackVictory:
                            // chat text for system chat messages
                            this.messageText.color = GuildColors.CHAT_ACTION_DEFAULT;
                            // For mock attack victories, the message field holds the target name
                            // and is passed through unparsed.
                            messageData.Add("target", guildChat.message);
                            messageLocalizedText = LocalizationHelper.Instance.GetText("GuildChat_MockAttackVictory", messageData);
                            break;
                        case GuildChatType.GuildResearchLevelUp:
                            // chat text for system chat messages
                            this.messageText.color = GuildColors.CHAT_ACTION_DEFAULT;
                            try
                            {
                                // Research level-up entries carry JSON with optional bonusType and
                                // level keys. A missing key leaves its placeholder out of the
                                // data. A parse or conversion failure is swallowed, so the
                                // sentence is still built from whatever was gathered.
                                var messageObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(guildChat.message);
							    if (messageObj != null)
    							{
                                    object rawBonusType = null;
                                    if (messageObj.TryGetValue("bonusType", out rawBonusType))
                                    {
                                        string bonusTypeString = Convert.ToString(rawBonusType);
                                        // The bonus type string picks a localized research title
                                        // by appending it to a fixed key prefix.
                                        messageData.Add("researchName", LocalizationHelper.Instance.GetText("GuildResearchTitle_" + bonusTypeString));
                                    }

                                    object rawBonusLevel = null;
                                    if (messageObj.TryGetValue("level", out rawBonusLevel))
                                    {
                                        // Convert.ToInt32 normalizes the deserialized JSON number,
                                        // which Json.NET stores as a long for integers, before it
                                        // is turned into text.
                                        messageData.Add("researchLevel", Convert.ToInt32(rawBonusLevel).ToString());
                                    }
                                }
                            }
                            catch (Exception) { /* NOP */ }
                            
                            messageLocalizedText = LocalizationHelper.Instance.GetText("GuildChat_ResearchLevelUp", messageData);
                            break;
                        case GuildChatType.GuildBossKickoff:
                        // Kickoff and complete share the parsing step. Text is produced only when
                        // the payload has a levelName that resolves to a known level entry.
                        case GuildChatType.GuildBossComplete:
                            // chat text for system chat messages
                            this.messageText.color = GuildColors.CHAT_ACTION_DEFAULT;
                            try
                            {
                                var messageObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(guildChat.message);
                                if (messageObj != null)
                                {
                                    object rawLevelName = null;
                                    if (messageObj.TryGetValue("levelName", out rawLevelName))
                                    {
                                        string levelName = Convert.ToString(rawLevelName);

                                        // populate chat message
                                        GuildBossLevelEntry levelEntry = GuildBossHelper.instance.GetLevelEntry(levelName);
                                        if (levelEntry != null)
                                        {
                                            messageData.Add("levelName", levelEntry.GetLocalizedLevelName());
                                            
                                            // conditionally display and populate
                                            if (guildChat.type == GuildChatType.GuildBossKickoff)
                                            {
                                                messageLocalizedText = LocalizationHelper.Instance.GetText("GuildChat_ConquestKickoff", messageData);
                                            }
                                            else if (guildChat.type == GuildChatType.GuildBossComplete)
                                            {
                                                messageLocalizedText = LocalizationHelper.Instance.GetText("GuildChat_ConquestComplete", messageData);
                                            }
                                        }    
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // error de-serializing JSON
                            }
                            break;
                    }

					messageText.text = messageLocalizedText;
                }
            }
        }

        // set the previous height
        this.m_previousHeight = UIUtil.GetSizeDelta(gameObject).y;
    }
}
