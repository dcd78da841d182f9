/*
 * Defines the data classes that tuning configuration is read into, one per game system, most of
 * them plain public fields whose initializers give the values a new instance starts with. The few
 * methods work on those fields after loading. Promotion costs are looked up by rarity and 1-based
 * level, bundle timers kept in hours are scaled to seconds, and achievements are found by name and
 * resolved for the running platform. Shop items read their action parameters and borrow prereqs
 * from a matching bundle or gacha box, and two cost tables become integer breakpoint dictionaries
 * through a shared interface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;

namespace Jallatro.Data.Config
{
	// ADVERTISING ------------------------------

	[Serializable]
	public class AdsConfig
	{
		public int rewardVideoLootMultiplier;
		public int rewardVideoCooldown;
		public float eventRewardBonusMultiplier;
		/// <summary>
		/// This field, like the other Dictionary&lt;string, object&gt; fields here, holds loosely
		/// typed values, so readers must cast or convert each entry themselves.
		/// </summary>
		public Dictionary<string, object> bonuses;
	}
	
	[Serializable]
	public class AudioConfig
	{
		public Dictionary<string, string> clips;
	}
	
	[Serializable]
	public class GridConfig
	{
		public int minBuildableX;
		public int maxBuildableX;
		public int minBuildableZ;
		public int maxBuildableZ;
		public GridCoordinates startCoords;
		public GridCoordinates endCoords;
	}

	[Serializable]
	public class RoadsConfig
	{
		public int requiredKeepLevel;
		public int[] keepLevelLimits;
	}

	[Serializable]
	public class BattleConfig
	{
		public int battleDuration;
		public int battleDurationWarning;
		public int guildBossBattleDuration;
		public int guildBossBattleDurationWarning;
		public float startingInvulnerability;
		public string theme;
		public int keepBossLevelBuff;
		public float chanceOfHealthPotion;
		public float chanceOfCritPotion;
		public int guildBossPotionInterval;
		public int guildBossPotionNotification;
		public int guildBossPotionCount;
		public Dictionary<string, float> guildBossPotions;
		public List<int> autoPilotSpeeds;
	}
	
	[Serializable]
	public class BonusConfig
	{
		public Dictionary<string, BonusApplicationType> applicationBonusTypes; // Whether Bonus values should be applied directly or added to the next multiplier
		public string[] prefixedBonusTypes;
	}
	
	[Serializable]
	public class CampaignConfig
	{
		/// <summary>
		/// The initializers on name, energyType, maxEnemyLevel (50) and starsPerLevel (3) are the
		/// values any instance starts with before the loader assigns its fields.
		/// </summary>
		public string name = "campaign_default";
		public bool arenaMode = false;
		public bool brawlMode = false; // Whether to use the brawl logic or regular campaign logic
		public int levelCount;
		public string userEventName;
		public List<string> backgroundTilePrefabNameSequence;
		public Dictionary<int, bool> mapChestIcons;
		public Dictionary<int, bool> battleStartFTUE;
		public string energyType = "PVEEnergy"; // What energy type the campaign will use
		public int maxEnemyLevel = 50;
		public int starsPerLevel = 3;
		public bool grantLootOnReplay;

		// Rewards
		public Dictionary<string, int>[] lootRolls; // The amount of rolls to get for each difficulty level
		public int[] levelSegments; // Segments are used to determine where rewards decrease or increase
		public Dictionary<string, int[][]> resourceRewards; // The rewards given out for clearing a level. Referenced by resource name, level, and stars earned
		public float resourceRewardsReplayMultiplier;

		// Scaling
		public int[][] xpPerUnit; // Boss units consider this enemy xp value to gain xp. This is reference by item rarity (-1) and enemy level
		public float xpPerUnitReplayMultiplier;
		public int[] requiredUserLevels; // The required user level to attack the index based level
		public int[] unitLevels; // The level of each enemy per level index
		public int[] unitRanks; // The rank of each enemy per level index

		// Theming
		public string themeDefault;
		public Dictionary<int, string> themeOverrides;
		/// <summary>
		/// The no-buff value is -1, which is why keepBossLevelBuffDefault starts at -1 rather than
		/// 0, since 0 is itself one of the valid buff levels.
		/// </summary>
		public Dictionary<int, int> keepBossLevelBuffOverrides; // 0-2 corresponds to keep level buff, -1 indicates no buff
		public int keepBossLevelBuffDefault = -1;
		public Dictionary<int, float> chanceOfHealthPotionOverrides;
		public Dictionary<int, float> chanceOfCritPotionOverrides;
		/// <summary>
		/// Both potion chance defaults start at -1f, a value no probability can take.
		/// </summary>
		public float chanceOfHealthPotionDefault = -1f;
		public float chanceOfCritPotionDefault = -1f;

		// Ascension
		public bool ascensionEnabled = false;
		public int starsForAscension;
		public int unitLevelBonusPerAscension;
		public int maxUnitLevelWithAscensionBonus;
		public int buildingLevelBonusPerAscension;
		public List<CampaignAscensionTierConfig> ascensionTiers;
	}

	[Serializable]
	public class CampaignAscensionTierConfig
	{
		public int ascension;
		/// <summary>
		/// Each tier pairs an ascension number with a loosely typed reward map.
		/// </summary>
		public Dictionary<string, object> rewards;
	}
	
	[Serializable]
	public class CraftingConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public Dictionary<string, List<List<string>>> buildings;
		public Dictionary<string, CraftingRecipeConfig> recipes;
	}
	
	[Serializable]
	public class CraftingRecipeConfig
	{
		public string name;
		public int period;
		public Dictionary<string, object> input;
		public Dictionary<string, object> output;
	}
	
	[Serializable]
	public class CraftingPayloadConfig
	{
		public Dictionary<string, int> resources;
	}
	
	[Serializable]
	public class EnergyTypeConfig
	{
		public int baseValue; // The base maximum amount they are able to have at any given time
		public int rechargePeriod; // How long it takes to recover 1 energy
		public int refillCost; // The cost in premium currency to refill to full
	}
	
	[Serializable]
	public class EnvironmentThemeConfig
	{
		/// <summary>
		/// A new theme starts with the Grid/city_theme tile set, a 4 by 4 fill, clearsOpenArea off
		/// and an ambient intensity of 1f.
		/// </summary>
		public string tileSetName = "Grid/city_theme";
		public int fillX = 4;
		public int fillZ = 4;
		public bool clearsOpenArea = false; //dictates whether the theme is only populated with plot items on the  unplotted areas, or on plotted and unplotted
		public bool usesTerrainDecorator;
		public List<string> cornerRoadPrefabs;
		public List<string> straightRoadPrefabs;
		public List<string> endRoadPrefabs;
		public string groundTileCorner;
		public string groundTileEdge;
		public string groundTileSingle;
		public string groundTileCenter; // center tile (for brawl)
		public string cameraBackgroundColor;
		public string lightingPrefabPath; // Prefab to apply if override
		public float ambientIntensity = 1f;
		public Dictionary<string, string> plotReplacements; // Replaced on plot (by name)
		public Dictionary<string, string> brushAdditions; // Replaced by name (never replaces original list)
		public Dictionary<string, string> minionReplacements; // Replaced by name (replaces original list)
		public Dictionary<string, List<string>> attachments; // Associated prefabs by plot name (2x per name, one default one modified)
		public string fencePrefab; // Decorator replacement (brawl)
		public List<string> textureOverrides; // List of tiles to replace color with an alternate version for non-plotted terrain (i.e. Tron blue tile in the center of the ground)
	}
	
	[Serializable]
	public class ExperientialItemsConfig
	{
		public int[] totalXPByLevel;
		public int equipmentLevelFusionRequiredUserLevel;
		public int equipmentRankFusionRequiredUserLevel;
		public int unitLevelFusionRequiredUserLevel;
		public int unitRankFusionRequiredUserLevel;
		public float fusionPercentage;
		/// <summary>
		/// The fusion maps are keyed by the ItemRarity enum rather than by strings, so every rarity
		/// in the data has to correspond to a member of that enum.
		/// </summary>
		public Dictionary<ItemRarity, int> fusionBaseXP;
		public Dictionary<ItemRarity, float> fusionXPMultiplier;
		public Dictionary<ItemType, Dictionary<string, int>> levelUpCostPerXP;
		/// <summary>
		/// The nesting runs rank, then item type, then resource name, ending in a per-XP cost for
		/// each resource at that rank.
		/// </summary>
		public Dictionary<int, Dictionary<ItemType, Dictionary<string, int>>> rankUpCostPerXP;
		public float rankStatBoost = 1f;
		public float promotionStatBoost = .05f;
		public string[] schools;
		public Dictionary<string, string> schoolAttackBonus;
		public Dictionary<string, string> schoolResists;
		public bool schoolsEnabled = true;
		public float schoolBaseDamageMultiplier = 2f;
		public float schoolBaseResistanceMultiplier = .5f;
		public float schoolRingResistanceMultiplier = .05f;
		public float schoolAmuletResistanceMultiplier = .1f;
		public float schoolWeaponDamageMultiplier = .25f;
	}
	
	[Serializable]
	public class GachaBoxConfig
	{
		public string name = string.Empty;
		public string resourceType = "Premium";
		/// <summary>
		/// Single and multi-pull prices are set independently. A multi-pull is cheaper only if the
		/// data prices it below multiPullCount times the single cost, e.g. 100 for a single pull
		/// against 900 for a 10-pull.
		/// </summary>
		public int singlePullCost;
		public int multiPullCost;
		public int multiPullCount;
		public List<Dictionary<string, object>> prereqs;
		public string hudIcon;
		public int hudIconPriority;
		public string welcomeScreen;
		public int welcomeScreenPriority;
		public int welcomeScreenTimeoutPeriod;
		/// <summary>
		/// Box items are keyed by string, and each carries a count, a firstPull flag and its own
		/// rewards, alongside the box-wide boxRewards.
		/// </summary>
		public Dictionary<string, GachaBoxItemConfig> boxItems;
		public Dictionary<string, object> boxRewards;
	}

	[Serializable]
	public class GachaBoxItemConfig
	{
		public int count;
		public bool firstPull;
		public Dictionary<string, object> rewards;
	}
	
	[Serializable]
	public class GiftConfig
	{
		public List<Dictionary<string, object>> prereqs; 
		public Dictionary<string, object> rewards;
		public string HUDIcon;
	}
	
	[Serializable]
	public class GuildsConfig
	{
		public Dictionary<string, int> creationResourceCosts;
		public int nameMinLength;
		public int nameMaxLength;
		public int messageMaxLength;
		public int memberLimit;
		public int chatPollingPeriod;
		public int chatDialogPollingPeriod;
		public int chatMaxLength;
		public int dailyInviteLimit;
		public int chestPollingPeriod;
		public int chestUnlockPeriod;
		public Dictionary<string, object> chestUnlockRewards;
		public int chestLootLimit;
		public int chestLootPeriod;
		public Dictionary<string, object>[] chestLootTable;
		public Dictionary<string, object> chestLootedRewards;
		public Dictionary<string, object> bonuses;
		public GuildResearchConfig research;
		public GuildBossConfig boss;
	}

	[Serializable]
	public class GuildResearchConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public List<int> investAmounts;
		public List<ResearchBonusConfig> bonuses;
	}

	[Serializable]
	public class GuildBossConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public List<string> defaultLevels;
		public string dailyBattlesResetTime = string.Empty;
		public int maxDailyBattles;
		public int battleQueryExpiration;
		public int lootQueryExpiration;
		public int minPollInterval;
	}
	
	[Serializable]
	public class GuildBossLevelConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public List<Dictionary<string, object>> levelItems;
		public int levelDuration = 72;
		public GuildBossRewardsConfig firstRewards;
		public GuildBossRewardsConfig repeatRewards;
	}
	
	[Serializable]
	public class GuildBossRewardsConfig
	{
		public string itemPack;
		public Dictionary<string, int> lootRolls;
		public Dictionary<string, int> resources;
	}
	
	[Serializable]
	public class IAPConfig
	{
		public const string ITEM_PREVIEW_WELCOME_SCREEN = "ItemPreview"; // Name of the welcome screen that previews an item

		// Overall
		public string name = string.Empty;
		public IAPType type; // IAPType dictates which item set to use for rewards and prereqs
		public string analyticsType = string.Empty;
		public bool isSuggested;
		public string bundleGroup = string.Empty;
		public float discount; // Total discount percentage expressed in a normalized form (i.e. 0.5 is 50%)

		// Platform product IDs
		public string iOSProductId = string.Empty;
		public string androidProductId = string.Empty;
		public string webProductId = string.Empty;

		// Constraints
		public List<Dictionary<string, object>> prereqs; 

		// Expiration
		public int expirationTimer;

		/// <summary>
		/// expirationTimer is stored in hours and scaled here to seconds, so 48 gives 48 * 3600 =
		/// 172800. The multiply is unchecked int arithmetic, so values above 596523 hours wrap
		/// around.
		/// </summary>
		public int ExpirationTimeInSeconds {
			get {
				return expirationTimer * 60 * 60;
			}
		}

		public int requiredTimeSincePurchaseOrPackActivation; // All bundles of the same category must not have been activated or viewed recently (if this prereq isn't set, it always succeeds)
		public int requiredTimeSincePurchaseOrPackActivationRandomizedBuffer; // A common buffer to ensure bundles don't activate at the exact same time all throughout the game

		/// <summary>
		/// This uses the same hour-to-second scaling, so a 24 hour requirement gives 86400 seconds.
		/// </summary>
		public int RequiredReactivationTimeInSeconds {
			get {
				return requiredTimeSincePurchaseOrPackActivation * 60 * 60;
			}
		}

		/// <summary>
		/// The randomized buffer is also configured in hours, so 2 becomes 7200 seconds.
		/// </summary>
		public int RequiredReactivationBufferTimeInSeconds {
			get {
				return requiredTimeSincePurchaseOrPackActivationRandomizedBuffer * 60 * 60;
			}
		}

		// Rewards
		public Dictionary<string, object> rewards;

		// UI
		public int hudIconPriority; // Bundles of the same category can only have one enabled per HUD icon type
		public int idleActionPriority;
		public bool flashOffer;
		public string welcomeScreen = string.Empty;
		public int welcomeScreenCooldown; // The number of days that should pass after an instance of the IAP has popped the special welcome dialog
	}
	
	[Serializable]
	public class IdleActionsConfig
	{
		public Dictionary<string, int> priorities;
	}
	
	[Serializable]
	public class InterpolatedCostsConfig
	{
		/// <summary>
		/// Both value types implement CostInterpolationInterface, and each builds its own
		/// breakpoint-to-value dictionary through segments().
		/// </summary>
		public Dictionary<string, MissingResourceCostInterpolationConfig> resources;
		public Dictionary<string, TimeCostInterpolationConfig> times;
	}
	
	[Serializable]
	public class SlotUpgradeConfig
	{
		public Dictionary<string, int> resourceCosts;
		public int slots;
	}
	
	[Serializable]
	public class InventoryConfig
	{
		public int defaultMaxUnits;
		/// <summary>
		/// Each entry pairs a resource cost map with a slot count, the same shape used for both
		/// units and equipment.
		/// </summary>
		public List<SlotUpgradeConfig> slotUpgradeUnits;
		public int defaultMaxEquipment;
		public List<SlotUpgradeConfig> slotUpgradeEquipment;
	}
	
	public class ItemConfig
	{
		public ItemType Type;
		public ItemRarity Rarity = ItemRarity.Common;
		public List<Dictionary<string, object>> Components;
		public WeaponType WeaponType = global::WeaponType.Melee;
		public string[] Schools;
	}
	
	[Serializable]
	public class ItemPackConfig
	{
		public string name;
		public Dictionary<ItemRarity, int> rolls;
		public string oddsTableName;
		public List<string> sets;
	}
	
	[Serializable]
	public class ItemPromotionConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public Dictionary<ItemRarity, List<RecipeCost>> recipeCosts;

		/// <summary>
		/// Looks up the promotion cost for a 1-based level: the rarity picks a list and level - 1
		/// indexes it. With three costs, level 1 reads index 0 and level 3 reads index 2. A rarity
		/// with no list, or a level past the end (level 4 here), returns null, so callers must
		/// handle a missing cost.
		/// </summary>
		public RecipeCost GetCost(ItemRarity rarity, int level)
		{
			RecipeCost cost = null;
			List<RecipeCost> recipeCostList = null;

			if(recipeCosts.ContainsKey(rarity))
			{
				recipeCostList = recipeCosts[rarity];
			}
			if (recipeCostList != null)
			{
				int index = (level - 1);
				if (index < recipeCostList.Count)
				{
					cost = recipeCostList[index];
				}
			}
			return cost;
		}

		/// <summary>
		/// Returns the number of cost entries for the rarity, which is also the highest level for
		/// which GetCost returns a cost. Three entries give 3, and a rarity without a list gives 0.
		/// </summary>
		public int MaxPromotionalLevel(ItemRarity rarity)
		{
			int level = 0;
			List<RecipeCost> recipeCostList = null;
			if(recipeCosts.ContainsKey(rarity))
			{
				recipeCostList = recipeCosts[rarity];
			}
			if (recipeCostList != null)
			{
				level = recipeCostList.Count;
			}
			return level;
		}
	}

	[Serializable]
	public class RecipeCost 
	{
		public Dictionary<ItemRarity, int> dusts;
		public Dictionary<string, int> resourceCosts;
	}

	[Serializable]
	public class ItemSetConfig
	{
		public string name;
		public Dictionary<ItemRarity, List<string>> items;
	}
	
	[Serializable]
	public class LoginBonusConfig
	{
		public int clientTrustThreshold;
		public int minutesBeforeLoginBonusActivates;
		public Dictionary<string, Dictionary<string, int>> PerHourValuesByUserLevel;
	}
	
	[Serializable]
	public class MissingResourceCostInterpolationConfig : CostInterpolationInterface
	{
		/// <summary>
		/// Keys arrive as numeric strings and values as loosely typed objects, and segments() turns
		/// both into ints.
		/// </summary>
		public Dictionary<string, System.Object> values;

		/// <summary>
		/// Builds integer breakpoints by passing each key and value through Convert.ToInt32, so
		/// {"1": 10, "60": 25} becomes {1: 10, 60: 25}. A non-numeric key throws FormatException,
		/// and two keys that convert to the same number, such as "5" and "05", make Add throw. A
		/// fractional value is rounded to even, so 2.5 becomes 2. A new dictionary is returned on
		/// every call.
		/// </summary>
		public Dictionary<int, int> segments()
		{
			Dictionary<int, int> lvlByValue = new Dictionary<int, int>();

			foreach(KeyValuePair<string, System.Object> pair in this.values)
			{
				lvlByValue.Add(System.Convert.ToInt32(pair.Key), System.Convert.ToInt32(pair.Value));
			}

			return lvlByValue;
		}
	}
	
	[Serializable]
	public class NotificationsConfig
	{
		public bool testMode;
		public int quietPeriod;
		public int queueInterval;
		public Dictionary<string, bool> enabledInitially;
		public Dictionary<string, bool> canBeDisabled;
	}
	
	[Serializable]
	public class OfflineConfig
	{
		public UserMetadataModel metadata;
		public List<Dictionary<string, object>> attackerItems;
		public List<Dictionary<string, object>> defenderItems;
	}
	
	[Serializable]
	public class PlatformConfig
	{
		// Serializable classes
		public class PlatformConfigAchievementEntry
		{
			public string name;
			public PlatformAchievementRequirement reqs;
			public PlatformAchievementIds achievementIds;
		}

		public class PlatformAchievementRequirement
		{
			public string stat;
			public int count;
		}

		public class PlatformAchievementIds
		{
			public string Android;
			public string IOS;
		}

		// List of PlatformConfigAchievementEntry
		public List<PlatformConfigAchievementEntry> achievements;

		/// <summary>
		/// Rebuilds the array from achievements on every read, in list order, so a caller that
		/// needs the names repeatedly should keep the result.
		/// </summary>
		public string[] AchievementNames {
			get {
				List<string> names = new List<string>();
				foreach(PlatformConfigAchievementEntry entry in achievements)
				{
					names.Add(entry.name);
				}
				return names.ToArray ();
			}
		}

		/// <summary>
		/// Picks the id for the running platform as reported by SystemInfoHelper: the Android id on
		/// Android and the iOS id on iPhone. Any other platform returns string.Empty without
		/// looking up an entry at all.
		/// </summary>
		public string GetAchievementId(string name)
		{
			string achievementId = string.Empty;
			
			RuntimePlatform platform = Helpers.SystemInfoHelper.instance.platform;
			if(platform == RuntimePlatform.Android)
			{
				achievementId = GetEntryWithName(name).achievementIds.Android;
			}
			else if(platform == RuntimePlatform.IPhonePlayer)
			{
				achievementId = GetEntryWithName(name).achievementIds.IOS;
			}
			
			return achievementId;
		}

		/// <summary>
		/// Returns the stat name from the requirement of the entry with this name.
		/// </summary>
		public string GetAchievementStat(string name)
		{
			PlatformConfigAchievementEntry entry = GetEntryWithName(name);
			return entry.reqs.stat;
		}

		/// <summary>
		/// Builds a fresh objective map with the fixed type "lifetime" plus the entry's stat and
		/// count. An entry requiring 10 of stat wins yields {type: lifetime, stat: wins, count:
		/// 10}, with count boxed as an int.
		/// </summary>
		public Dictionary<string, object> GetAchievementObjective(string name)
		{
			Dictionary<string, object> ob = new Dictionary<string, object>();
			PlatformConfigAchievementEntry entry = GetEntryWithName(name);
			ob.Add("type", "lifetime");
			ob.Add("stat", entry.reqs.stat);
			ob.Add("count", entry.reqs.count);
			return ob;
		}

		/// <summary>
		/// Scans the list in order using ordinal, case-sensitive string Equals. When names repeat
		/// the first entry wins, and null comes back when none match.
		/// </summary>
		private PlatformConfigAchievementEntry GetEntryWithName(string name)
		{
			PlatformConfigAchievementEntry entryWithName = null;
			foreach(PlatformConfigAchievementEntry entry in achievements)
			{
				if(entry.name.Equals(name))
				{
					entryWithName = entry;
					break;
				}
			}
			return entryWithName;
		}
	}
	
	[Serializable]
	public class PVPConfig
	{
		public List<PVPTierConfig> tiers;
		
		public UnitItemModel defaultBoss;
		public int xpPerAttackerWin;
		public int xpPerAttackerLoss;
		public int minimumTier;
		public int maximumTier;
		
		public List<PVPTierConfig> tiersV2;
		public bool tiersV2WelcomeDialogEnabled; // Whether the welcome dialog shows on tier entry
		public int tierMaxMedals;
		
		public int winsForStreak;
		public int streakBonusMedals;
		public List<int> medalsPerConsecutiveWin; // If a user wins lots of consecutive times, the medals start decreasing

		public int unprotectedTier; // Players can lose medals to users in tiers less than this, but they cannot lose medals if they have *less* in total than the minimum of their tier [index 0]
		public int minimumLevelRequiredForPVP;

		public List<UserTournamentTierConfig> guildTournamentTiers;

		public int userTournamentPointsForWin;
		public int userTournamentPointsForLoss;
		public List<UserTournamentTierConfig> userTournamentTiers;
		public int userTournamentRefreshPeriod;
		public string userTournamentWelcomeScreen;
	}
	
	[Serializable]
	public class PVPTierConfig
	{
		public int tier;
		public int medals;
		public Dictionary<string, int> resourceRewards;
		public string lootItemPackName;
		public int refreshCost;
	}
	
	[Serializable]
	public class QuestConfig
	{
		public string userDailyResetTime;
	}
	
	[Serializable]
	public class QuestItemConfig
	{
		public string name;
		public string category;
		public int recommendedPriority;
		public bool showProgress = true; // An override based on whether we consider it trackable
		public Dictionary<string, object> cta; // Call to Action Configuration
		public List<Dictionary<string, object>> prereqs;
		public Dictionary<string, object> objective;
		public Dictionary<string, object> rewards;
		public string onClaimIncrementTrigger;
	}
	
	[Serializable]
	public class RatingEntry
	{
		public string property; // The entry is compared against this value
		public string condition; // The comparison type to evaluate the prereq
		public object value; // The value to compare with the property
	}
	
	[Serializable]
	public class RatingConfig
	{
		public List<RatingEntry> prereqs;
		public int cooldown;
		public int frequencyCap;
		public string positiveUrlAndroid;
		public string positiveUrlIOS;
		public string positiveUrlWeb;
		public string negativeUrlAndroid;
		public string negativeUrlIOS;
		public string negativeUrlWeb;
		public int consecutivePVPWins;
		public int consecutivePVEWins;
	}
	
	[Serializable]
	public class ResearchBonusConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public string bonusType;
		public string resourceType;
		public List<ResearchBonusLevelConfig> levels;
	}

	[Serializable]
	public class ResearchBonusLevelConfig
	{
		/// <summary>
		/// Each list element is one research level, pairing the bonus value with its resource
		/// amount.
		/// </summary>
		public float bonusValue;
		public int resourceAmount;
	}
	
	[Serializable]
	public class ResistancesConfig
	{
		
	}
	
	[Serializable]
	public class ResourceTypeConfig
	{
		public bool isStoredInBuildings;
		public int maxAmount;
		public bool hasDoober;
	}
	
	[Serializable]
	public class ShopItemConfig
	{
		public string name;
		public string category;
		public List<Dictionary<string, object>> prereqs;
		public Dictionary<string, int> resourceCosts;
		/// <summary>
		/// actionParams holds the parameters for this action; the getters below read its itemName,
		/// itemPackName, iapBundleName and gachaBoxName keys.
		/// </summary>
		public ShopItemAction action;
		public Dictionary<string, object> actionParams;
		public int highlightStyle;
		public bool alwaysShow;

		/// <summary>
		/// Fills prereqs only when the data left them null. An item whose action parameters name an
		/// IAP bundle takes that bundle's prereqs; otherwise one naming a gacha box takes the box's
		/// prereqs. The bundle name is checked first and returns even when no bundle config is
		/// found, so a gacha box name on the same item is then ignored. The list is assigned by
		/// reference, so afterwards the shop item and the source config share one prereq list.
		/// </summary>
		public void InitializePrereqs()
		{
			// Prereqs given explicitly by the data are kept and never replaced.
			if(prereqs != null)
			{
				// Already overridden
				return;
			}

			string iapBundleName = GetIAPBundleName();
			if(!string.IsNullOrEmpty(iapBundleName))
			{
				// The IAPManager singleton must already exist when this runs, and the
				// GachaBoxManager singleton must exist for the branch below.
				IAPConfig iapConfig = MonoBehaviourSingleton<IAPManager>.instance.GetIAPConfigByName(iapBundleName);
				if(iapConfig != null)
				{
					prereqs = iapConfig.prereqs;
				}
				return;
			}

			string gachaBoxName = GetGachaBoxName();
			if(!string.IsNullOrEmpty(gachaBoxName))
			{
				GachaBoxConfig gachaBoxConfig = MonoBehaviourSingleton<GachaBoxManager>.instance.GetGachaBoxConfigByName(gachaBoxName);
				if(gachaBoxConfig != null)
				{
					prereqs = gachaBoxConfig.prereqs;
				}
				return;
			}
		}

		/// <summary>
		/// Returns the itemName action parameter as a string, or null when the key is absent or its
		/// value isn't a string, because the as cast yields null instead of throwing. The three
		/// getters below follow the same pattern for their own keys.
		/// </summary>
		public string GetItemName()
		{
			System.Object i_item = null;
			if(actionParams.ContainsKey("itemName"))
			{
				actionParams.TryGetValue("itemName", out i_item);
			}
			
			string item_name = i_item as string;
			return item_name;
		}

		public string GetItemPackName()
		{
			System.Object i_item = null;
			if(actionParams.ContainsKey("itemPackName"))
			{
				actionParams.TryGetValue("itemPackName", out i_item);
			}
			
			string item_name = i_item as string;
			return item_name;
		}

		/// <summary>
		/// InitializePrereqs relies on this null or empty result to move on to the gacha box check.
		/// </summary>
		public string GetIAPBundleName()
		{
			System.Object i_item = null;
			if(actionParams.ContainsKey("iapBundleName"))
			{
				actionParams.TryGetValue("iapBundleName", out i_item);
			}
			
			string item_name = i_item as string;
			return item_name;
		}
		
		public string GetGachaBoxName()
		{
			System.Object i_item = null;
			if(actionParams.ContainsKey("gachaBoxName"))
			{
				actionParams.TryGetValue("gachaBoxName", out i_item);
			}
			
			string item_name = i_item as string;
			return item_name;
		}
	}
	
	[Serializable]
	public class TimeCostInterpolationConfig : CostInterpolationInterface
	{
		/// <summary>
		/// Each field is the value for its time unit, and segments() places it at that unit's
		/// length in seconds.
		/// </summary>
		public int second;
		public int minute;
		public int hour;
		public int day;
		public int week;
		public int month;

		/// <summary>
		/// Maps the configured values onto breakpoints in seconds: 1, 60, 3600, 86400, a week of
		/// 604800, and 2419200, which is 28 days, so a month here is four weeks. A new dictionary
		/// is built on every call, and unset fields appear as 0.
		/// </summary>
		public Dictionary<int, int> segments()
		{
			Dictionary<int, int> lvlByValue = new Dictionary<int, int>
			{
				{ 1, this.second },
				{ 60, this.minute },
				{ 3600, this.hour },
				{ 86400, this.day },
				{ 604800, this.week },
				{ 2419200, this.month }
			};

			return lvlByValue;
		}
	}

	[Serializable]
	public class BuildingLimitConfig
	{
		public string[] uniqueItems;
		public Dictionary<string, int>[] levelLimits;
	}
	
	[Serializable]
	public class GateLimitConfig
	{
		public int[] levelLimits;
	}
	
	[Serializable]
	public class ArenaConfig
	{
		public Dictionary<string, object>[] items;
		/// <summary>
		/// The waves array is jagged: it holds an array of waves, each an array of loosely typed
		/// entries.
		/// </summary>
		public Dictionary<string, object>[][] waves;
	}
	
	[Serializable]
	public class ArmyVersusArmyConfig
	{
		public int deckSize;
		public int deployedSize;
		public int handSize;
		public float damageMultiplier;
		public float casterDamageMultiplier;
		public float meleeDamageMultiplier;
		public float rangedDamageMultiplier;
	}

	[Serializable]
	public class BuildingResearchConfig
	{
		public List<Dictionary<string, object>> prereqs;
		public List<int> investAmounts;
		/// <summary>
		/// Maps each string key to a list of research bonuses, using the same ResearchBonusConfig
		/// shape as guild research.
		/// </summary>
		public Dictionary<string, List<ResearchBonusConfig>> buildings;
	}
}
