/*
 * Holds the player's campaign records, keyed by campaign name, and runs the request that ascends a
 * campaign. Initialize either builds a single local default record or asks the server through a
 * transaction. In the server case, initialized turns true only when that transaction's result
 * handler has rebuilt the dictionary. An ascend request is sent through TransactionManager, and
 * its result replaces the campaign record, records an achievement, reports analytics and shows the
 * rewards in a stacked dialog. isAscendPending makes sure only one ascend request is in flight at
 * a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Parse;

using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class CampaignManager : MonoBehaviourSingleton<CampaignManager>
{
	public Dictionary<string, UserCampaignModel> campaigns;

	public bool initialized { get; private set; }
	public bool useRemoteData { get; private set; }
	public bool isAscendPending { get; private set; }

	/// <summary>
	/// Keeps the campaign data alive across scene loads.
	/// </summary>
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Reset runs first so any earlier data and the initialized flag are cleared before the new
	/// source fills them.
	/// </summary>
	public void Initialize(bool useRemoteData = false)
	{
		this.useRemoteData = useRemoteData;
		Reset();

		if (useRemoteData)
		{
			this.GetCampaignData();
		}
		else
		{
			UserCampaignModel model = new UserCampaignModel();
			model.name = "campaign_default";
			campaigns[model.name] = model;

			this.initialized = true;
		}
	}

	public void Reset()
	{
		this.initialized = false;

		campaigns = new Dictionary<string, UserCampaignModel>();
	}

	#region Get Campaign

	void GetCampaignData()
	{
		TransactionManager.instance.AddTransaction(new Transaction("GetCampaignData", null, OnGetCampaignDataTransactionResult));
	}

	void OnGetCampaignDataTransactionResult(TransactionResult result)
	{
		// The dictionary is replaced, not merged, so campaigns missing from the server response
		// disappear locally.
		campaigns = new Dictionary<string, UserCampaignModel>();

		Dictionary<string, object> results = result.data as Dictionary<string, object>;
		if (results != null)
		{
			if (results.ContainsKey("campaigns"))
			{
				List<object> parseCampaigns = results["campaigns"] as List<object>;
				if (parseCampaigns != null)
				{
					foreach (ParseObject parseCampaign in parseCampaigns)
					{
						if (parseCampaign != null)
						{
							UserCampaignModel model = new UserCampaignModel(parseCampaign);
							campaigns[model.name] = model;
						}
					}
				}
			}
		}

		this.initialized = true;
	}

	/// <summary>
	/// Never returns null: an unknown name gets a blank record, which is stored so later calls
	/// return the same object.
	/// </summary>
	public UserCampaignModel GetCampaign(string campaignName)
	{
		UserCampaignModel campaign = null;
		if (campaigns != null)
		{
			campaigns.TryGetValue(campaignName, out campaign);
		}

		if (campaign == null)
		{
			campaign = new UserCampaignModel();
			campaign.name = campaignName;
			campaigns[campaignName] = campaign;
		}

		return campaign;
	}
	#endregion

	#region Ascend

	/// <summary>
	/// Calls made while an ascend is pending are ignored without invoking the callback.
	/// </summary>
	public void AscendCampaign(string campaignName, Transaction.TransactionResultDelegate callback = null)
	{
		if (!isAscendPending)
		{
			isAscendPending = true;

			// The target ascension is computed before the request, so the achievement gets the
			// value the player is ascending to, not the one reported back.
			int nextAscension = CampaignHelper.instance.GetAscension(campaignName) + 1;

			// Runs in a fixed order: the achievement is recorded only when the response carries a
			// campaign object, then the shared handler updates state and shows rewards, then the
			// caller's callback runs.
			Transaction.TransactionResultDelegate onTransactionResult = delegate(TransactionResult result) {
				Dictionary<string, object> resultData = result.data as Dictionary<string, object>;
				if (resultData != null && resultData.ContainsKey("campaign") && resultData["campaign"] is ParseObject)
				{
					MonoBehaviourSingleton<AchievementManager>.instance.SetMaxUserAchievement("MaxAscension_" + campaignName, nextAscension);
				}

				OnAscendCampaignTransactionResult(result);

				if (callback != null)
				{
					callback(result);
				}
			};

			Dictionary<string, object> parameters = new Dictionary<string, object>()
			{
				{ "campaign", campaignName }
			};

			Transaction transaction = new Transaction("AscendCampaign", parameters, onTransactionResult);
			TransactionManager.instance.AddTransaction(transaction);
		}
	}

	void OnAscendCampaignTransactionResult(TransactionResult result)
	{
		// The pending flag is cleared before anything else, so a new ascend can be requested even
		// when the response has no usable data.
		isAscendPending = false;

		Dictionary<string, object> results = result.data as Dictionary<string, object>;
		if (results != null)
		{
			UserCampaignModel campaignModel = null;
			if (results.ContainsKey("campaign"))
			{
				ParseObject parseCampaign = results["campaign"] as ParseObject;
				if (parseCampaign != null)
				{
					campaignModel = new UserCampaignModel(parseCampaign);
					campaigns[campaignModel.name] = campaignModel;
				}
			}

			if (results.ContainsKey("items") || results.ContainsKey("rewards"))
			{
				List<LootModel> itemLoots = new List<LootModel>();
				List<string> itemNames = new List<string>();

				if (results.ContainsKey("items"))
				{
					itemLoots = LootHelper.instance.ProcessParseLootItems(results["items"] as List<object>);
					if (itemLoots.Count > 0)
					{
						// Each loot entry becomes a "+1 pull <item>" label, and the labels are
						// joined with commas as the analytics item list.
						foreach (ItemLootModel itemLoot in itemLoots)
						{
							itemNames.Add("+1 pull " + itemLoot.item.name);
						}
					}
				}

				Dictionary<string, int> resources = new Dictionary<string, int>();
				if (results.ContainsKey("rewards"))
				{
					IDictionary<string, object> apiRewards = results["rewards"] as IDictionary<string, object>;

					// The same reward dictionary feeds two places: a resource total for the
					// economy analytics event, and loot that is applied so the rewards can be
					// displayed.
					resources = RewardHelper.instance.GetResourcesReward(apiRewards);

					// Add loot for item display
					LootHelper.instance.ApplyLoots(LootUtil.ConvertRewardsToLoot(apiRewards, false), true);
				}

				Dictionary<string, object> eventParameters = new Dictionary<string, object>()
				{
					{ "ascension", campaignModel.ascension }
				};
				AnalyticsHelper.TrackEconomyEventStart("Campaign Ascension",
					campaignModel.name,
					string.Join(",", itemNames.ToArray()),
					eventParameters);
				AnalyticsHelper.TrackEconomyEventEnd(resources, false);

				// The reveal dialog is stacked over whatever is open, so the earlier dialog comes
				// back when it is unstacked.
				RevealFlowStartDialog dialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>();
				if (dialog)
				{
					dialog.RegisterTracking("Campaign Ascension", campaignModel.name);
					dialog.Populate(itemLoots);
				}
			}
		}
	}
	#endregion
}
