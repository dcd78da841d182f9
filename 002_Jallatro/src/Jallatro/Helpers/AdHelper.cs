using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Utils;
using UnityEngine;
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Jallatro.Helpers
{
	public class AdHelper
	{
		public AdHelper()
		{
		}

		private static readonly AdHelper m_instance = new AdHelper();

		public static AdHelper instance { get { return m_instance; } }

		private RevealFlowStartDialog m_revealFlowDialog;
		private string m_promoId;

		/// <summary>
		/// Retrieve the ads configuration.
		/// </summary>
		/// <returns>An AdsConfig object containing the ads configration values or null.</returns>
		public AdsConfig GetConfig()
		{
			return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<AdsConfig>("config", "ads");
		}

		/// <summary>
		/// Retrieve the timer value of when the user last viewed a reward ad.
		/// </summary>
		/// <returns>An int containing the timer value or 0 if the user has never viewed one.</returns>
		public int getLastSeenRewardVideoAd()
		{
			return UserHelper.instance.GetMetadataTimer("LastViewedRewardAd");
		}

		/// <summary>
		/// Retrieve the bonus multiplier to apply to loot rewards.
		/// </summary>
		/// <returns>An integer amount of the bonus multiplier.</returns>
		public int getRewardVideoBonusMultiplier()
		{
			int bonusMultiplier = 1;
			AdsConfig adsData = GetConfig();

			if (adsData != null)
			{
				bonusMultiplier = adsData.rewardVideoLootMultiplier;
			}

			return bonusMultiplier;
		}

		public float getEventRewardBonusMultiplier()
		{
			float bonusMultiplier = 0;
			AdsConfig adsData = GetConfig();


			if (adsData != null)
			{
				bonusMultiplier = adsData.eventRewardBonusMultiplier;
			}

			return bonusMultiplier;
		}
		/// <summary>
		/// Retrieve a list of the bonuses and their multipliers that are active based on the reward asd cooldown.
		/// </summary>
		/// <returns>A Dictionary containing the bonus name (key) and the multiplier amount (value) or null.</returns>
		public Dictionary<string, object> GetActiveBonuses()
		{
			Dictionary<string, object> bonuses = null;

			if (isCooldownActive())
			{
				AdsConfig adsConfig = GetConfig();
				if (adsConfig != null)
				{
					// If reward ad is active add in user event bonus
					List<UserEventScheduleConfig> activeEventSchedules = UserEventHelper.instance.GetActiveScheduleConfigs();
					if (activeEventSchedules != null)
					{

						foreach (UserEventScheduleConfig eventSchedule in activeEventSchedules)
						{
							if (eventSchedule != null)
							{
								string key = "ResourceFromBattleUserEvent_" + eventSchedule.templateName;

								if (!adsConfig.bonuses.ContainsKey(key))
								{
									float bonusMultiplierAmount = getEventRewardBonusMultiplier();
									if (bonusMultiplierAmount > 0)
									{
										adsConfig.bonuses.Add(key, bonusMultiplierAmount);
									}
								}
							}
						}
					}

					bonuses = adsConfig.bonuses;

				}
			}
			return bonuses;
		}

		/// <summary>
		/// Retrieve the cooldown value to apply to loot rewards.
		/// </summary>
		/// <returns>An int amount of seconds the cooldown is set to.</returns>
		public int getRewardVideoCooldown()
		{
			int cooldown = 0;
			AdsConfig adsData = GetConfig();

			if (adsData != null)
			{
				cooldown = adsData.rewardVideoCooldown;
			}

			return cooldown;
		}

		/// <summary>
		/// If it has been over the cooldown timer for rewarded ad.
		/// </summary>
		/// <returns>A boolean of whether the cooldown is active or not.</returns>
		public bool isCooldownActive()
		{
			bool cooldownActive = false;

			int lastSeen = getLastSeenRewardVideoAd();

			if (lastSeen > 0)
			{
				int timeElapsed = getRewardVideoCooldown();

				if (timeElapsed > 0)
				{
					int elapsed = TimeHelper.instance.GetTimeElapsedSinceEvent(lastSeen);

					if (elapsed < timeElapsed)
					{
						cooldownActive = true;
					}
				}
			}

			return cooldownActive;
		}

		/// <summary>
		/// Retrieve the cooldown timer to how long the Ad Bonus is active.
		/// </summary>
		/// <returns>A formatted time value (ie. 3h32m13s).</returns>
		public string getBonusTimeRemaining()
		{
			string bonusTime = string.Empty;
			int remainingTime = 0;

			int lastSeen = getLastSeenRewardVideoAd();

			if (lastSeen > 0)
			{
				int cooldown = getRewardVideoCooldown();
				int eventTime = lastSeen + cooldown;
				remainingTime = TimeHelper.instance.GetTimeRemainingUntilEvent(eventTime);
			}

			if (remainingTime > 0)
			{
				bonusTime = TimeUtil.FormatTimeRemaining(remainingTime, -2147483648, true, false);
			}
			return bonusTime;
		}

		public static UnityEngine.UI.Text BonusTextFlyUp(GameObject targetPosition)
		{
			GameObject bonus_text = UltraAssetManager.Instantiate("gui/AdBonusFlyUp");
			bonus_text.transform.SetParent(UIUtil.GetUIRoot().transform);
			bonus_text.transform.position = targetPosition.transform.position;
			bonus_text.transform.localScale = Vector3.one;
			Vector3 orig_pos = new Vector3(0, 100, -1000) + bonus_text.transform.localPosition;
			bonus_text.transform.localPosition = orig_pos;
			bonus_text.transform.SetAsLastSibling();

			UnityEngine.UI.Text anamationText = bonus_text.GetComponent<UnityEngine.UI.Text>();
			anamationText.text = "+Bonus Activated!";
			anamationText.color = Color.green;

			RectTransform rt = bonus_text.GetComponent<RectTransform>();
			float targetY;
			float flyTo = 160;
			targetY = rt.anchoredPosition.y + flyTo;
			LeanTween.moveLocalY(bonus_text, targetY, 0.65f).setDestroyOnComplete(true);

			return anamationText;
		}

		public void ProcessXPromoReward(string json)
		{
			Dictionary<string, object> rewardJson = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
			if (rewardJson != null && rewardJson.ContainsKey("promoId"))
			{
				object promoId = rewardJson["promoId"];
				m_promoId = promoId?.ToString();
				if (!string.IsNullOrEmpty(m_promoId))
				{
					if (!hasXpromoRewardBeenClaimed(m_promoId))
					{
						m_revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>(true);

						Dictionary<string, object> data = new Dictionary<string, object>();
						data.Add("reward", json);


						Transaction t = new Transaction("ClaimXPromoReward", data, OnClaimXPromoReward);
						t.gateLatestContent = true;
						t.forceRestartOnUpdate = true;
						t.metadataValidationType = Transaction.MetadataValidationType.None;
						t.encrypt = true;
						MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(t);
					}
				}
			}
		}

		bool hasXpromoRewardBeenClaimed(string promoId)
		{
			return UserHelper.instance.GetMetadataFlag(promoId);
		}

		private void OnClaimXPromoReward(TransactionResult result)
		{
			Dictionary<string, object> json = result.data as Dictionary<string, object>;
			List<object> loots = (json != null && json.ContainsKey("loots")) ? json["loots"] as List<object> : null;
			if (loots != null)
			{
				List<LootModel> lootModels = new List<LootModel>();
				if (loots.Count > 0)
				{
					foreach (object l in loots)
					{
						if (l is Dictionary<string, object>)
						{
							LootModel loot = LootUtil.ConvertLoot((Dictionary<string, object>)l);
							if (loot != null)
							{
								lootModels.Add(loot);
							}
						}
					}
					LootHelper.instance.ApplyLoots(lootModels, true);
				}
				if (loots.Count > 0 && m_revealFlowDialog != null)
				{
					m_revealFlowDialog.Populate(lootModels);
				}
				m_revealFlowDialog = null;
				if (!string.IsNullOrEmpty(m_promoId))
				{
					KongregateAPI.GetAPI().Analytics.FinishPromoAward(m_promoId);
					m_promoId = null;
				}
			}
		}
	}
}
