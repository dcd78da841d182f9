/*
 * Starts each kind of battle by building a BattleManifest, storing it in
 * UserManager.instance.battleManifest and loading the "assault" level. Most paths run in two
 * steps. A public Start method stores a provisional manifest, shows indeterminate loading and
 * queues a server transaction. Its private callback then rebuilds the manifest from the returned
 * data, ends the session play with a label, loads the level and stops the loading indicator. The
 * FTUE and own-city paths load at once with no transaction, and a callback that lacks its expected
 * data returns early, leaving the provisional manifest stored.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;

public class AssaultTransitionManager : MonoBehaviourSingleton<AssaultTransitionManager>
{
	/// <summary>
	/// Builds a campaign manifest named "ftue" with 1 star, no resource rewards and the given
	/// loots, then loads straight away without asking the server. Level 1 and level 2 each show
	/// their own cutscene after the load call; any other level shows none.
	/// </summary>
	public void StartFTUELevel(int ftueLevel, List<LootModel> ftueLoots) {
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateCampaign("ftue", ftueLevel, 1, null, ftueLoots));
		SessionManager.instance.PlayEnds("Start Battle");
		UltraLoadManager.LoadLevel("assault");
		UltraLoadManager.StopIndeterminateLoading();
		if (ftueLevel == 1) {
			UltraLoadManager.instance.DisplayFTUECutsceneClouds ();
		} 
		else if (ftueLevel == 2) {
			UltraLoadManager.instance.DisplayFTUECutsceneValeria ();
		}
	}

	/// <summary>
	/// Stores the same manifest and sends the same "StartCampaignLevel" payload as
	/// StartCampaignLevel, but shows no loading indicator and loads nothing. The caller's callback
	/// receives the result and decides what happens next.
	/// </summary>
	public void StartNonAssaultCampaignLevel(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> campaignResourceRewards, List<LootModel> campaignLoots, Transaction.TransactionResultDelegate callback) {
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateCampaign (campaignName, campaignLevel, campaignStars, campaignResourceRewards, campaignLoots));
		Dictionary<string, object> dictionary = new Dictionary<string, object> {
			{ "campaign", campaignName },
			{ "level", campaignLevel },
			{ "stars", campaignStars }
		};

		TransactionManager.instance.AddTransaction (new Transaction ("StartCampaignLevel", dictionary, callback));
	}

	/// <summary>
	/// The provisional manifest is stored first because the callback reads its availableResources
	/// when it rebuilds the manifest.
	/// </summary>
	public void StartCampaignLevel(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> campaignResourceRewards, List<LootModel> campaignLoots) {
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateCampaign (campaignName, campaignLevel, campaignStars, campaignResourceRewards, campaignLoots));
		UltraLoadManager.StartIndeterminateLoading("assault");
		Dictionary<string, object> dictionary = new Dictionary<string, object> {
			{ "campaign", campaignName },
			{ "level", campaignLevel },
			{ "stars", campaignStars }
		};

		TransactionManager.instance.AddTransaction(new Transaction("StartCampaignLevel", dictionary, OnStartCampaignLevelTransactionResult));
	}

	/// <summary>
	/// Acts only when data is a dictionary whose "battle" entry is a ParseObject; in every other
	/// case nothing changes.
	/// </summary>
	private void OnStartCampaignLevelTransactionResult(TransactionResult result) {
		Dictionary<string, object> dictionary = result.data as Dictionary<string, object>;
		if (dictionary == null || !dictionary.ContainsKey("battle")) {
			return;
		}
		Parse.ParseObject parseObject = dictionary["battle"] as Parse.ParseObject;
		if (parseObject != null) {
			UserCampaignBattleModel battle = new UserCampaignBattleModel(parseObject);
			// availableResources comes from the provisional manifest stored by StartCampaignLevel,
			// so that call must come first; the server's battle model supplies everything else.
			BattleManifest battleManifest = BattleManifestFactory.CreateCampaign(battle, UserManager.instance.battleManifest.availableResources);
			UserManager.instance.battleManifest = battleManifest;
			SessionManager.instance.PlayEnds("Start Battle");
			UltraLoadManager.LoadLevel("assault");
			UltraLoadManager.StopIndeterminateLoading();
		}
	}

	/// <summary>
	/// Stores a PVP manifest with no battle data until the server answers, and sends the defender's
	/// id as the only payload.
	/// </summary>
	public void StartPVPBattle(string defenderId) {
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreatePVP());
		UltraLoadManager.StartIndeterminateLoading("assault");
		Dictionary<string, object> dictionary = new Dictionary<string, object> {
			{ "defenderId", defenderId }
		};
		TransactionManager.instance.AddTransaction(new Transaction("StartBattle", dictionary, OnStartPVPBattleTransactionResult));
	}

	private void OnStartPVPBattleTransactionResult(TransactionResult result) {
		Dictionary<string, object> dictionary = result.data as Dictionary<string, object>;
		if (dictionary == null || !dictionary.ContainsKey("battle")) {
			return;
		}
		
		Parse.ParseObject parseObject = dictionary["battle"] as Parse.ParseObject;
		if (parseObject != null) {
			UserBattleModel battle = new UserBattleModel(parseObject);
			// The opponent name below is filled in only when the open dialog is a
			// BattleSelectDialog; otherwise pvpEnemyUsername is left as the factory made it.
			BattleManifest battleManifest = BattleManifestFactory.CreatePVP(battle);
			UserManager.instance.battleManifest = battleManifest;
			if (DialogManager.instance.currentDialog != null) {
				BattleSelectDialog battleSelectDialog = DialogManager.instance.currentDialog as BattleSelectDialog;
				if (battleSelectDialog != null) {
					string opponentName = battleSelectDialog.GetOpponentName();
					battleManifest.pvpEnemyUsername = opponentName;
				}
			}
			SessionManager.instance.PlayEnds("Start Battle");
			UltraLoadManager.LoadLevel("assault");
			UltraLoadManager.StopIndeterminateLoading();
		}
	}

	/// <summary>
	/// Follows the PVP path, but uses the arena factory methods and the "StartArenaBattle"
	/// transaction.
	/// </summary>
	public void StartPVPArenaBattle(string defenderId) {
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreatePVPArena());
		UltraLoadManager.StartIndeterminateLoading("assault");
		Dictionary<string, object> dictionary = new Dictionary<string, object> {
			{ "defenderId", defenderId }
		};
		TransactionManager.instance.AddTransaction(new Transaction("StartArenaBattle", dictionary, OnStartPVPArenaBattleTransactionResult));
	}

	private void OnStartPVPArenaBattleTransactionResult(TransactionResult result) {
		Dictionary<string, object> dictionary = result.data as Dictionary<string, object>;
		if (dictionary == null || !dictionary.ContainsKey("battle")) {
			return;
		}

		Parse.ParseObject parseObject = dictionary["battle"] as Parse.ParseObject;
		if (parseObject != null) {
			UserBattleModel battle = new UserBattleModel(parseObject);
			BattleManifest battleManifest = BattleManifestFactory.CreatePVPArena(battle);
			UserManager.instance.battleManifest = battleManifest;
			if (DialogManager.instance.currentDialog != null) {
				BattleSelectDialog battleSelectDialog = DialogManager.instance.currentDialog as BattleSelectDialog;
				if (battleSelectDialog != null) {
					string opponentName = battleSelectDialog.GetOpponentName();
					battleManifest.pvpEnemyUsername = opponentName;
				}
			}
			SessionManager.instance.PlayEnds("Start Battle");
			UltraLoadManager.LoadLevel("assault");
			UltraLoadManager.StopIndeterminateLoading();
		}
	}

	/// <summary>
	/// The member is stored on GuildManager before the manifest is built, and guildMember must not
	/// be null because its objectId becomes the defenderId.
	/// </summary>
	public void StartGuildMemberMockBattle(GuildMemberInfoModel guildMember) {
		GuildManager.instance.mockAttackGuildMember = guildMember;
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateGuildMemberMockBattle());
		UltraLoadManager.StartIndeterminateLoading("assault");
		Dictionary<string, object> dictionary = new Dictionary<string, object> {
			{ "defenderId", guildMember.objectId }
		};
		TransactionManager.instance.AddTransaction(new Transaction("StartMockBattle", dictionary, OnStartMockBattleTransactionResult));
	}

	/// <summary>
	/// This result carries a list of defender items under "defenderItems" rather than a battle
	/// object.
	/// </summary>
	private void OnStartMockBattleTransactionResult(TransactionResult result) {
		Dictionary<string, object> dictionary = result.data as Dictionary<string, object>;
		if (dictionary == null || !dictionary.ContainsKey("defenderItems")) {
			return;
		}

		ItemModelList itemModelList = new ItemModelList();
		List<object> list = dictionary["defenderItems"] as List<object>;
		if (list != null) {
			// Each element is cast to a dictionary, so an element of any other type throws. Items
			// for which ConvertItem returns null are dropped: for example, three entries with one
			// null conversion give a list of two.
			foreach (Dictionary<string, object> defenderItemsDictionary in list) {
				ItemModel itemModel = ItemUtil.ConvertItem(defenderItemsDictionary, false);
				if (itemModel != null) {
					itemModelList.Add(itemModel);
				}
			}
		}
		// An empty item list is still used when "defenderItems" is not a list, so the battle loads
		// with no defender items.
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateGuildMemberMockBattle(itemModelList));
		SessionManager.instance.PlayEnds("Start Mock Battle");
		UltraLoadManager.LoadLevel("assault");
		UltraLoadManager.StopIndeterminateLoading();
	}

	public void StartGuildBossBattle(GuildBossLevelEntry entry) {
		// Progress is reset before the entry becomes levelInProgress, which the callback later
		// updates and reads.
		entry.ResetBattleProgress ();
		GuildBossHelper.instance.levelInProgress = entry;
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateGuildBossBattle());
		UltraLoadManager.StartIndeterminateLoading("assault");
		Dictionary<string, object> dictionary = new Dictionary<string, object> {
			{ "battleId", entry.battleId }
		};
		// Sends only the entry's battleId, and flags the transaction with encrypt = true.
		TransactionManager.instance.AddTransaction(new Transaction("StartGuildBossBattle", dictionary, OnStartGuildBossBattleTransactionResult) {  encrypt = true });
	}

	private void OnStartGuildBossBattleTransactionResult(TransactionResult result) {
		Dictionary<string, object> dictionary = result.data as Dictionary<string, object>;
		if (dictionary == null || !dictionary.ContainsKey("guildBossBattle")) {
			return;
		}

		// Unlike the other callbacks, this one does not test the ParseObject for null before
		// building the model.
		Parse.ParseObject parseObject = dictionary["guildBossBattle"] as Parse.ParseObject;
		GuildBossBattleModel battle = new GuildBossBattleModel(parseObject);
		// Updates the stored entry in place with the server model, so the manifest below is built
		// from the refreshed entry.
		GuildBossHelper.instance.levelInProgress.UpdateModel (battle);

		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateGuildBossBattle(GuildBossHelper.instance.levelInProgress));
		SessionManager.instance.PlayEnds("Start Guild Boss Battle");
		UltraLoadManager.LoadLevel("assault");
		UltraLoadManager.StopIndeterminateLoading();
	}

	/// <summary>
	/// Runs entirely on the client: it shows loading without a level name, then stops it right
	/// after the LoadLevel call.
	/// </summary>
	public void StartAttackOwnCityBattle() {
		BattleManifest battleManifest = (UserManager.instance.battleManifest = BattleManifestFactory.CreateAttackOwnCity());
		UltraLoadManager.StartIndeterminateLoading();
		SessionManager.instance.PlayEnds("Start City Battle");
		UltraLoadManager.LoadLevel("assault");
		UltraLoadManager.StopIndeterminateLoading();
	}
}
