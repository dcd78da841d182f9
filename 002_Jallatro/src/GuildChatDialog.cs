/*
 * Runs the guild chat screen: it shows stored chats, polls for new ones on a timer and sends the
 * player's messages. A locally sent message appears at once as a pending row, mapped to its send
 * transaction. When the result arrives, the row either takes the server's object id and text or is
 * removed if a poll already delivered that chat. Chats are deduplicated by object id and inserted
 * at the same timestamp-ordered index in the row list and among the layout's children. The number
 * of sends is reported when the dialog is backed out of or closed.
 */
using System.Collections.Generic;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildChatDialog : BaseDialog
{
	public GuildChestRewardPanel chestRewardPanel;
	public ScrollRect chatMessageScrollRect;
	public VerticalLayoutGroup chatMessageLayout;
	public GameObject chatMessagePrefab;
	public InputField chatInputField;

	/// <summary>
	/// Counts messages handed to GuildManager to send; TrackChatCounter reports it.
	/// </summary>
	private int m_chatCounter;
	/// <summary>
	/// Chats with a server object id, keyed by that id; used to skip chats already shown.
	/// </summary>
	private Dictionary<string, GuildChatModel> m_chatModels = new Dictionary<string, GuildChatModel>();
	/// <summary>
	/// Shown rows in ascending timestamp order; AddChat searches this list to place new rows.
	/// </summary>
	private List<GuildChatGridItem> m_chatGridItems = new List<GuildChatGridItem>();
	/// <summary>
	/// Rows for sent messages still awaiting their send result, keyed by the send transaction.
	/// </summary>
	private Dictionary<Transaction, GuildChatGridItem> m_pendingChatGridItems = new Dictionary<Transaction, GuildChatGridItem>();

	protected override void Start()
	{
		base.Start();

		// Poll guild chats manually for the first time
		// Automatically poll guild chats at a specific interval after
		GuildsConfig config = GuildHelper.instance.GetConfig();
		// A period of zero or less disables automatic polling; otherwise the first poll runs with
		// no delay and then repeats every chatDialogPollingPeriod seconds.
		if (config != null && config.chatDialogPollingPeriod > 0)
		{
			InvokeRepeating("PollGuildChats", 0f, config.chatDialogPollingPeriod);
		}

		// Populate
		Populate();
	}

	protected void OnDestroy()
	{
		// Stops the repeating PollGuildChats invoke started in Start.
		CancelInvoke();
	}

	protected override void OnBacked()
	{
		TrackChatCounter();

		base.OnBacked();
	}

	protected override void OnClosed()
	{
		TrackChatCounter();

		base.OnClosed();
	}

	public override void OnAcceptButtonClick()
	{
		SendGuildChat();
	}

	// ---
	// Chat Input Field
	// ---

	public void OnChatInputFieldValueChange()
	{
		GuildsConfig config = GuildHelper.instance.GetConfig();
		if (config != null)
		{
			// Accept stays disabled while the text is empty or only whitespace.
			SetAcceptButtonInteractable(!string.IsNullOrEmpty(chatInputField.text.Trim()));
		
			// Text longer than chatMaxLength is cut to its first chatMaxLength characters; for
			// example, 205 characters with a limit of 200 keeps the first 200.
			if (chatInputField.text.Length > config.chatMaxLength)
			{
				chatInputField.text = chatInputField.text.Substring(0, config.chatMaxLength);
			}	
		}
	}

	public void OnChatInputFieldEndEdit()
	{
		SendGuildChat();
	}

	// ---
	// Guild Chat
	// ---

	private void SendGuildChat()
	{
		if (chatInputField)
		{
			string message = chatInputField.text.Trim();
			if (!string.IsNullOrEmpty(message))
			{
				Transaction transaction = null;
				// Before GuildManager is initialized, no send is attempted, the counter is not
				// incremented and no row is added.
				if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
				{
					transaction = MonoBehaviourSingleton<GuildManager>.instance.SendGuildChat(GuildChatType.None, message, OnSendGuildChatTransactionResult);
					// The counter rises for each send handed to the manager, whatever its later
					// result.
					m_chatCounter++;
				}

				if (transaction != null)
				{
					// The local copy uses server time so it sorts among polled chats, and it has
					// no object id until the send result supplies one.
					GuildChatModel guildChatModel = new GuildChatModel
					{
						timestamp = TimeHelper.instance.serverTime,
						senderObjectId = UserHelper.instance.GetUserId(),
						senderUsername = UserHelper.instance.GetUsername(),
						message = message
					};

					// Pending rows are not entered into m_chatModels because they have no object
					// id yet.
					GuildChatGridItem guildChatGridItem = AddChat(guildChatModel, true);
					if (guildChatGridItem)
					{
						m_pendingChatGridItems[transaction] = guildChatGridItem;
					}
					
					// Clearing and reselecting the field lets the player type the next message
					// right away.
					chatInputField.text = string.Empty;
					chatInputField.Select();
				}
			}
		}
	}

	private void OnSendGuildChatTransactionResult(TransactionResult result)
	{
		GuildChatGridItem guildChatGridItem = null;
		m_pendingChatGridItems.TryGetValue(result.transaction, out guildChatGridItem);

		if (guildChatGridItem != null)
		{
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null && data.ContainsKey("guildChat"))
			{
				ParseObject entity = data["guildChat"] as ParseObject;
				// Checking the returned object id against m_chatModels decides whether to keep the
				// poll's copy or the local one.
				if (entity != null && m_chatModels.ContainsKey(entity.ObjectId))
				{
					// Already shown from a poll result, drop the local copy
					m_chatGridItems.Remove(guildChatGridItem);
					Destroy(guildChatGridItem.gameObject);
				}
				else if (entity != null)
				{
					// The server's id and message replace the local values, and registering the id
					// makes later polls skip this chat.
					guildChatGridItem.guildChat.objectId = entity.ObjectId;

					if (entity.ContainsKey("message"))
					{
						guildChatGridItem.guildChat.message = entity.Get<string>("message");
					}
					guildChatGridItem.pending = false;
					m_chatModels.Add(guildChatGridItem.guildChat.objectId, guildChatGridItem.guildChat);
				}
			}

			// The mapping is dropped once a result for a known row arrives, even when the data
			// lacks a guildChat object; in that case the row stays pending.
			m_pendingChatGridItems.Remove(result.transaction);
		}
	}

	public void PollGuildChats()
	{
		if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
		{
			MonoBehaviourSingleton<GuildManager>.instance.PollGuildChats(OnPollGuildChatsTransactionResult);
		}
	}

	private void OnPollGuildChatsTransactionResult(TransactionResult result)
	{
		// Add guild chat messages
		if (MonoBehaviourSingleton<GuildManager>.instance.polledGuildChats != null)
		{
			// AddChat filters out chats whose object id is already known, so repeated messages in
			// a poll add no rows.
			foreach (GuildChatModel guildChatModel in MonoBehaviourSingleton<GuildManager>.instance.polledGuildChats)
			{
				AddChat(guildChatModel, false);
			}
		}

		// Refresh chest contribution meter
		if (chestRewardPanel)
		{
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if (data != null)
			{
				// The chest panel refreshes only when the result carries chest reward or chest
				// unlock data.
				if (data.ContainsKey("guildChestRewards") || data.ContainsKey("guildChestUnlock"))
				{
					chestRewardPanel.Refresh();
				}
			}
		}
	}

	private void OnChatGridItemResize(GuildChatGridItem chatGridItem)
	{
		FitLayoutToContents();
	}

	private GuildChatGridItem AddChat(GuildChatModel guildChatModel, bool pending = false)
	{
		GuildChatGridItem guildChatGridItem = null;
		if (guildChatModel != null)
		{
			bool duplicate = false;
			if (pending == false)
			{
				if (m_chatModels.ContainsKey(guildChatModel.objectId))
				{
					duplicate = true;
				}
				else
				{
					m_chatModels.Add(guildChatModel.objectId, guildChatModel);
				}
			}

			if (duplicate == false)
			{
				int chatIndex = 0;

				// Scanning from the newest row backward, the new chat goes right after the first
				// row whose timestamp is not later than its own. With rows at 10, 20 and 30, a
				// chat at 25 gets index 2, and a chat older than every row gets index 0. Equal
				// timestamps are placed after existing rows.
				if (m_chatGridItems.Count > 0)
				{
					for (int i = m_chatGridItems.Count - 1; i >= 0; i--)
					{
						GuildChatGridItem otherChatGridItem = m_chatGridItems[i];
						if (guildChatModel.timestamp >= otherChatGridItem.guildChat.timestamp)
						{
							chatIndex = i + 1;
							break;
						}
					}
				}

				if (chatMessageLayout && chatMessagePrefab)
				{
					GameObject guildChatGridItemGameObject = UIUtil.AddChild(chatMessageLayout.gameObject, chatMessagePrefab, false);
					// Matching the sibling index to the list index keeps on-screen order equal to
					// timestamp order.
					guildChatGridItemGameObject.transform.SetSiblingIndex(chatIndex);

					GuildChatGridItem component = GameObjectUtil.GetComponent<GuildChatGridItem>(guildChatGridItemGameObject, false);
					if (component)
					{
						component.Populate(guildChatModel, pending);

						// Background hiding alternates by how many rows existed before this one,
						// not by the index the row is inserted at.
						if (m_chatGridItems.Count % 2 == 0)
						{
							component.HideBackground();
						}

						// Any change in a row's size triggers a full recalculation of the layout
						// height.
						component.OnResizeListeners += OnChatGridItemResize;

						m_chatGridItems.Insert(chatIndex, component);

						guildChatGridItem = component;
					}
				}	
			}
		}

		return guildChatGridItem;
	}

	private void FitLayoutToContents()
	{
		if (chatMessageLayout)
		{
			Vector2 size = UIUtil.GetSizeDelta(chatMessageLayout.gameObject);

			int childCount = chatMessageLayout.transform.childCount;
			// Height is the gaps between children plus top and bottom padding plus every child's
			// height; three children of 40 with spacing 5 and padding 10 and 10 give 2*5 + 20 +
			// 120 = 150.
			float totalChildHeight = ((childCount - 1) * chatMessageLayout.spacing) + chatMessageLayout.padding.top + chatMessageLayout.padding.bottom;
			for (int i = 0; i < childCount; i++)
			{
				GameObject child = chatMessageLayout.transform.GetChild(i).gameObject;
				Vector2 childSize = UIUtil.GetSizeDelta(child);
				totalChildHeight += childSize.y;
			}

			UIUtil.SetSizeDelta(chatMessageLayout.gameObject, new Vector2(size.x, totalChildHeight));

			// Scroll to the bottom of the list view
			if (chatMessageScrollRect)
			{
				// A zero normalized position puts a vertical ScrollRect at its bottom, where the
				// newest chats are.
				chatMessageScrollRect.normalizedPosition = Vector2.zero;
			}

			// Force the layout to re-render so the latest changes are displayed
			chatMessageLayout.SetLayoutVertical();
			Canvas.ForceUpdateCanvases();
		}
	}

	// ---
	// Main
	// ---

	private void Populate()
	{
		// Disable accept button until there is text
		SetAcceptButtonInteractable(false);

		// Refresh chest contribution meter
		if (chestRewardPanel)
		{
			chestRewardPanel.Populate(this);
		}

		// Chat input field
		if (chatInputField)
		{
			chatInputField.text = string.Empty;

			GuildsConfig config = GuildHelper.instance.GetConfig();
			if (config != null)
			{
				chatInputField.characterLimit = config.chatMaxLength;
			}	
		}

		// Clear any old chats and refresh them from the guild manager
		if (chatMessageLayout)
		{
			// Rows are rebuilt from GuildManager's stored chats only when it is initialized;
			// otherwise the layout is left empty.
			GameObjectUtil.DestroyChildren(chatMessageLayout.gameObject);

			if (MonoBehaviourSingleton<GuildManager>.instance.initialized)
			{
				if (MonoBehaviourSingleton<GuildManager>.instance.guildChats != null)
				{
					foreach (GuildChatModel guildChatModel in MonoBehaviourSingleton<GuildManager>.instance.guildChats)
					{
						AddChat(guildChatModel, false);
					}
				}
			}
		}
	}

	// ---
	// Analytics
	// ---
	private void TrackChatCounter()
	{
		// Reports the number of sends, as a string, under the chat_ui action.
		GuildHelper.instance.TrackNavAction("chat_ui", m_chatCounter.ToString());
	}
}
