using System;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;

/// <summary>
/// Class used for interacting with the guild boss gameobject.
/// </summary>
public class GuildBoss : MonoBehaviour
{
	/// <summary>
	/// Gets the boss unit that was created.
	/// </summary>
	public GameObject leader
	{
		get { return m_leader; }
	}

	private GameObject m_leader; // 1 per battle
	private float m_potionInterval; // how often (in seconds) the ally will drop the next health potion
	private float m_potionNotification; // how many seconds before the potion drop the client should be informed so that an ultimate can be used
	private int m_potionCount; // how many potions have been left to drop in this battle
	private float m_potionTimer; // keeps track of how long until the next drop
	private string m_nextPotionToDrop; // potion asset names

	/// <summary>
	/// Initialization event that occurs when the behaviour is enabled.
	/// </summary>
	private void Start()
	{
		BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
		if (manifest == null)
		{
			Debug.LogError("GuildBoss.Start: battle manifest is null.");
			return;
		}
		if (!manifest.isGuildBossBattle)
		{
			Debug.LogError("GuildBoss.Start: battle manifest is not flagged as a guild boss battle.");
			return;
		}
		m_potionInterval = BattleHelper.instance.GetGuildBossPotionInterval();
		m_potionNotification = BattleHelper.instance.GetGuildBossPotionNotification();
		m_potionCount = BattleHelper.instance.GetGuildBossPotionCount();
		RollNextPotionToDrop();
	}

	/// <summary>
	/// Update event that occurs every frame.
	/// </summary>
	private void Update()
	{
		if (BattleManager.instance == null || !BattleManager.instance.isBattleActive)
			return;

		m_potionTimer -= Time.deltaTime;
		if (m_potionTimer <= 0.0f && m_potionCount > 0)
		{
			if (HUDManager.instance)
				HUDManager.instance.HidePotionDrop();

			DropNextPotion();
			RollNextPotionToDrop();
		}
		else if (m_potionTimer <= m_potionNotification && !String.IsNullOrEmpty(m_nextPotionToDrop))
		{
			if (HUDManager.instance)
				HUDManager.instance.ShowPotionDrop(m_nextPotionToDrop, Mathf.CeilToInt(m_potionTimer));
		}
	}

	/// <summary>
	/// Creates the guild bosses for the battle.
	/// </summary>
	public void CreateGuildBosses()
	{
		if (GuildBossHelper.instance.levelInProgress == null)
		{
			Debug.LogError("GuildBoss.CreateGuildBosses: active boss level is null.");
			return;
		}
		UnitItemModel bossModel = GuildBossHelper.instance.levelInProgress.GetLeaderUnitItem();
		if (bossModel == null)
		{
			Debug.LogError("GuildBoss.CreateGuildBosses: boss model is null.");
			return;
		}
		m_leader = ItemUtil.InstantiateItem(bossModel);
		if (m_leader == null)
		{
			Debug.LogError("GuildBoss.CreateGuildBosses: unable to instantiate boss unit.");
			return;
		}
		// position the offensive boss.
		GameObject bossSlot0 = GetGuildBossSlot(0);
		if (bossSlot0 == null)
			return;
		
		m_leader.layer = 17;
		m_leader.tag = "Boss";
		m_leader.transform.position = bossSlot0.transform.position;
		m_leader.transform.rotation = Quaternion.LookRotation(new Vector3(-1, 0, 0));

		Attack attackComponent = m_leader.GetComponent<Attack>();
		if (attackComponent != null)
			attackComponent.TargetMask = 16;
		
		// set stats and add equipment
		m_leader = GuildBossHelper.instance.levelInProgress.ApplyBossModifiers(m_leader, true);
		m_leader = GuildBossHelper.instance.levelInProgress.AttachBossEquipment(m_leader);
	}

	/// <summary>
	/// Activates the guild bosses.
	/// </summary>
	public void ActivateGuildBosses()
	{
		if (m_leader == null)
		{
			Debug.LogError("GuildBoss.ActivateGuildBosses: leader is null.");
			return;
		}
		DestroyableObject destroyableComponent = m_leader.GetComponent<DestroyableObject>();
		if (destroyableComponent != null)
			destroyableComponent.Aggro(null, false, false);

		Animator bossAnimator = m_leader.GetComponent<Animator>();
		if (bossAnimator != null)
			bossAnimator.Play("Emote");

		GameObject bossSlot0 = GetGuildBossSlot(0);
		if (bossSlot0 != null)
			PFX.Notify(bossSlot0, "UNIT_SPAWNED");
	}

	/// <summary>
	/// Gets the boss spawn slot for a specific position on the keep.
	/// </summary>
	/// <param name="position">Position index, starting at 0.</param>
	private GameObject GetGuildBossSlot(int position)
	{
		GameObject keepObject = GridSystemManager.instance.keepItem;
		if (keepObject == null)
		{
			Debug.LogError("GuildBoss.GetGuildBossSlot: cannot find keep.");
			return null;
		}

		Transform bossPosition = keepObject.transform.FindChild("BossPosition_" + position);
		if (bossPosition == null)
		{
			Debug.LogError("GuildBoss.GetGuildBossSlot: cannot find guild boss slot " + position + ".");
			return null;
		}

		return bossPosition.gameObject;
	}

	/// <summary>
	/// Drops the health potion and decrements the total count.
	/// </summary>
	private void DropNextPotion()
	{
		if (String.IsNullOrEmpty(m_nextPotionToDrop))
		{
			Debug.LogError("GuildBoss.DropNextPotion: potion to drop is null or empty.");
			return;
		}
		if (m_leader == null)
		{
			Debug.LogError("GuildBoss.DropNextPotion: leader is null.");
			return;
		}
		LootDropper lootDropper = m_leader.GetComponent<LootDropper>();
		if (lootDropper == null)
		{
			Debug.LogError("GuildBoss.DropNextPotion: leader does not have a LootDropper component.");
			return;
		}
		lootDropper.SpawnLoot(m_nextPotionToDrop);
		
		m_potionCount--;
	}

	/// <summary>
	/// Calculates the next potion to be dropped.
	/// </summary>
	private void RollNextPotionToDrop()
	{
		// if there are no more potions, clear the next potion.
		if (m_potionCount <= 0)
		{
			m_nextPotionToDrop = null;
		}
		else
		{
			// get the total weight.
			Dictionary<string, float> potions = BattleHelper.instance.GetGuildBossPotions();
			float totalWeight = 0.0f;
			foreach (float weight in potions.Values)
			{
				totalWeight += weight;
			}

			// roll a random number to determine the next potion.
			float randomNumber = UnityEngine.Random.Range(0, totalWeight);
			// search the potions for a match
			totalWeight = 0.0f;
			foreach (KeyValuePair<string, float> potion in potions)
			{
				totalWeight += potion.Value;
				if (randomNumber <= totalWeight)
				{
					m_nextPotionToDrop = potion.Key;
					break;
				}
			}
		}

		m_potionTimer += m_potionInterval;
	}

	/// <summary>
	/// Records the battle progress as the % of damage taken for a guild boss level.
	/// </summary>
	public void RecordGuildBossProgress()
	{
		if (GuildBossHelper.instance.levelInProgress != null && GuildBossHelper.instance.levelInProgress.battleProgressRecorded)
			return;

		if (m_leader == null)
		{
			Debug.LogError("GuildBoss.RecordGuildBossProgress: leader is null.");
			return;
		}
		DestroyableObject destroyableComponent = m_leader.GetComponent<DestroyableObject>();
		if (destroyableComponent != null && !destroyableComponent.destroyed)
		{
			destroyableComponent.isInvulnerable = true;
			destroyableComponent.isTargetable = false;
		}

		// get the boss model, determine the progress
		GuildBossLevelEntry entry = GuildBossHelper.instance.levelInProgress;
		float hitPoints = UnitUtil.GetHitPoints(m_leader);
		float maxHitPoints = UnitUtil.GetMaxHitPoints(m_leader);
		float boss1Health = (1 - (hitPoints / maxHitPoints)) * 100.0f;
		float progressBefore = GuildBossHelper.instance.levelInProgress.progress;
		float progressDone = boss1Health - progressBefore;
		progressDone = Mathf.Max(0, progressDone);

		// add this progress to the relevant progress record
		entry.RecordBattleProgress(progressDone);
	}

	/// <summary>
	/// Communicates the guild boss battle to the cloud.
	/// </summary>
	/// <param name="isVictory">is the battle a victory</param>
	public void GuildBossBattleComplete(bool isVictory)
	{
		if (!GuildBossHelper.instance.levelInProgress.battleProgressRecorded)
		{
			Debug.LogError("GuildBoss.GuildBossBattleComplete: something went wrong, no progress was recorded.");
			return;
		}

		// build the transaction
		Dictionary<string, object> data = new Dictionary<string, object> {
			{ "battleId", GuildBossHelper.instance.levelInProgress.battleId },
			{ "progressToAdd", GuildBossHelper.instance.levelInProgress.progressToAdd },
			{ "isVictory", isVictory }
		};
		Transaction transaction = new Transaction("OnGuildBossBattleComplete", data, OnGuildBossBattleCompleteTransactionResult) { encrypt = true };
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
	}

	/// <summary>
	/// Callback for when the battle complete transaction gets a result.
	/// </summary>
	/// <param name="result">The result.</param>
	private void OnGuildBossBattleCompleteTransactionResult(TransactionResult result)
	{
		Dictionary<string, object> returnedData = result.data as Dictionary<string, object>;
		if (returnedData != null)
		{
			if (returnedData.ContainsKey("guildBossBattle"))
			{
				Parse.ParseObject guildBossBattlePO = returnedData["guildBossBattle"] as Parse.ParseObject;
				GuildBossBattleModel guildBossBattle = new GuildBossBattleModel(guildBossBattlePO);
				GuildBossHelper.instance.levelInProgress.UpdateBattleProgress(guildBossBattle);
			}
			if (returnedData.ContainsKey("guildBossLoot"))
			{
				Parse.ParseObject guildBossLootPO = returnedData["guildBossLoot"] as Parse.ParseObject;
				GuildBossBattleModel guildBossLoot = new GuildBossBattleModel(guildBossLootPO);
				GuildBossHelper.instance.CreateOrUpdateLootEntries(new List<GuildBossBattleModel> { guildBossLoot });
			}
			if (returnedData.ContainsKey("completedGuildBossLevels"))
			{
				var completedGuildBossLevels = returnedData["completedGuildBossLevels"] as List<object>;
				GuildHelper.instance.UpdateCompletedGuildBossLevels(completedGuildBossLevels);
			}
		}

		// end the battle
		PlayEnds();
	}

	/// <summary>
	/// Sends the play ends to the server.
	/// </summary>
	private void PlayEnds()
	{
		// gather batle manifest
		BattleManifest battleManifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
		if (battleManifest == null)
		{
			Debug.LogWarning("GuildBoss.PlayEnds: unable to get battle manifest.");
			return;
		}

		// gather level entry
		GuildBossLevelEntry levelEntry = GuildBossHelper.instance.levelInProgress;
		if (levelEntry == null)
		{
			Debug.LogWarning("GuildBoss.PlayEnds: unable to get entry of level in progress.");
			return;
		}

		// extract relevant data
		string sp = (levelEntry.progressToAdd / 100.0f).ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
		string hp = (levelEntry.progress / 100.0f).ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
		int expirationTimestamp = levelEntry.GetExpirationTimestamp();
		string resultString = String.Empty;
		if (levelEntry.victory)
			resultString = "win";
		else if (battleManifest.isBattleTimeUp)
			resultString = "lose_time";
		else if (battleManifest.isSurrender)
			resultString = "surrender";
		else
			resultString = "lose_defeat";

		MonoBehaviourSingleton<SessionManager>.instance.PlayEnds(sp + ";" + hp + ";" + resultString + ";" + expirationTimestamp);
	}
}
