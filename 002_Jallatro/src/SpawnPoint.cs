/*
 * Spawns one unit at this object's position and sets it up for battle. Awake starts Init, which
 * clears earlier state, waits until the end of the frame and then calls SpawnUnit. The object pool
 * path runs Init again through RequestObjectPoolInit, unless Awake already ran in that frame.
 * SpawnUnit builds the unit from unitModel, or else from the Prefab name, and sets its level from
 * the parent plot's FixedLevel. It then applies boss scaling and assault-scene setup, links the
 * unit to a gate through KeyHolder, and arms it. Ambush units stay inactive until TriggerAmbush
 * turns them on after a delay in frames.
 */
using System.Collections;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;

public class SpawnPoint : MonoBehaviour, IObjectPoolable
{
	public bool IsBoss;

	/// <summary>
	/// Init resets this to 2 each time it runs. It multiplies a boss's BaseMass in assault scenes.
	/// </summary>
	private float bossStatBoost;

	public int gameLayer = 17;

	/// <summary>
	/// Copied to the spawned unit's Attack.TargetMask when the unit has an Attack component.
	/// </summary>
	public LayerMask targetLayerMask = 65536;

	public string AnimatorState = "Idle";

	public string Weapon = string.Empty;

	public GameObject Prefab;

	public bool IsAmbush;

	public bool hasSpawned;

	/// <summary>
	/// Zero or less means no override. SpawnUnit applies it only to minions, or to heroes when
	/// setHeroLevelFromPlotLevel is set.
	/// </summary>
	public int overrideLevel = -1;

	public bool setHeroLevelFromPlotLevel;

	private bool m_ObjectPoolInitialized;

	/// <summary>
	/// Holds the frame in which Awake ran, so the pool path does not run Init a second time in that
	/// same frame.
	/// </summary>
	private int m_awakeFrameCount = -1;

	public UnitItemModel unitModel { get; set; }

	public GameObject spawnedUnit { get; private set; }

	public GameObject gate { get; private set; }

	private void Awake()
	{
		m_awakeFrameCount = Time.frameCount;
		StartCoroutine(Init());
	}

	public IEnumerator Init()
	{
		if (spawnedUnit != null)
		{
			Object.Destroy(spawnedUnit);
			spawnedUnit = null;
		}
		unitModel = null;
		gate = null;
		bossStatBoost = 2f;
		hasSpawned = false;
		// State is reset before this wait, so a unitModel, Prefab or gate assigned later in the
		// same frame is still there when the unit spawns.
		yield return new WaitForEndOfFrame();
		// Skips spawning if SpawnUnit was already called directly during the wait.
		if (!spawnedUnit)
		{
			SpawnUnit();
			hasSpawned = true;
		}
	}

	private IEnumerator ObjectPoolAwake()
	{
		// Running Init again here would destroy and respawn the unit that Awake's Init just made.
		if (m_awakeFrameCount != Time.frameCount)
		{
			yield return StartCoroutine(Init());
		}
		m_ObjectPoolInitialized = true;
	}

	public void RequestObjectPoolInit()
	{
		m_ObjectPoolInitialized = false;
		// A coroutine cannot start on an inactive object, so in that case ObjectPoolInitComplete
		// keeps returning false.
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine(ObjectPoolAwake());
		}
	}

	public bool ObjectPoolInitComplete()
	{
		return m_ObjectPoolInitialized;
	}

	public void SetGate(GameObject gate)
	{
		this.gate = gate;
		// If no unit exists yet, SpawnUnit attaches the KeyHolder once the unit is created.
		if (spawnedUnit != null)
		{
			AddKeyHolder();
		}
	}

	public void ChangeOverrideLevel(int newLevel)
	{
		// Zero or negative values are ignored and the current override stays.
		if (newLevel > 0)
		{
			overrideLevel = newLevel;
			if (spawnedUnit != null)
			{
				// Unlike the path in SpawnUnit, this sets the level on an existing unit without
				// checking for minion or setHeroLevelFromPlotLevel.
				UnitStats unitStats = spawnedUnit.GetComponent<UnitStats>();
				(unitStats.model as ExperientialItemModel).level = overrideLevel;
			}
		}
	}

	private void AddKeyHolder()
	{
		// Reuses an existing KeyHolder so repeated calls do not stack extra components.
		KeyHolder keyHolder = spawnedUnit.GetComponent<KeyHolder>();
		if (keyHolder == null)
		{
			keyHolder = spawnedUnit.AddComponent<KeyHolder>();
		}
		keyHolder.gate = gate;
	}

	public static int GetUnitLevelBasedOnPlotLevel(int plotFixedLevel)
	{
		int unitLevel = 1;
		if (plotFixedLevel > 1)
		{
			// Truncates toward zero. Plot level 4 gives 2.63 × 3 = 7.89, so 7. Plot level 2 gives
			// 2. Level 1 or lower gives 1.
			unitLevel = (int)(2.630000114440918f * (float)(plotFixedLevel - 1));
		}
		return unitLevel;
	}

	public void SpawnUnit()
	{
		// Keeps the previous unit so that, in a keep, it can be removed from BossBattleEnemyGroup
		// before the new unit is added.
		GameObject previousUnit = spawnedUnit;
		DestroySpawn();
		// This is set even when the requirement below fails and no unit is created.
		hasSpawned = true;
		PlotLevelRequirement plotLevelRequirement = GetComponent<PlotLevelRequirement>();
		// If the requirement is not met, the old unit is already destroyed and no new one takes
		// its place.
		if (plotLevelRequirement != null && !plotLevelRequirement.MeetsRequirements())
		{
			return;
		}
		// Marks the case where neither unitModel nor Prefab was given, so no failure warning is
		// logged.
		bool hasNoUnitSource = false;
		if (unitModel != null && !string.IsNullOrEmpty(unitModel.name))
		{
			spawnedUnit = ItemUtil.InstantiateItem(unitModel);
			SpriteHelper.instance.GetItemIcon(unitModel);
			if (BattleManager.instance != null)
			{
				UnitItemModel unitItemModel = ItemUtil.GetItemModel(spawnedUnit) as UnitItemModel;
				if (unitItemModel != null)
				{
					BattleManager.instance.ApplyCampaignLevelUpgrades(unitItemModel);
				}
			}
		}
		else if ((bool)Prefab)
		{
			string unitName = Prefab.name;
			EnvironmentTheme theme = MonoBehaviourSingleton<GridDecoratorManager>.instance.theme;
			// An environment theme can swap the prefab name for a different minion name.
			if (theme != null && theme.minionReplacements != null && theme.minionReplacements.ContainsKey(unitName))
			{
				unitName = theme.minionReplacements[unitName];
			}
			spawnedUnit = ItemUtil.InstantiateItem(unitName);
			if (BattleManager.instance != null)
			{
				UnitItemModel unitItemModel = ItemUtil.GetItemModel(spawnedUnit) as UnitItemModel;
				if (unitItemModel != null)
				{
					BattleManager.instance.ApplyCampaignLevelUpgrades(unitItemModel);
				}
			}
			SpriteHelper.instance.GetItemIcon(unitName);
		}
		else
		{
			hasNoUnitSource = true;
		}
		if (gate != null)
		{
			// The gate is destroyed so that, with no unit to carry its key, it does not stay
			// locked for good.
			if (spawnedUnit == null)
			{
				Debug.LogError("SpawnPoint was set to generate a unit to unlock a gate, but we never got a unit. We probably need to assign a default hero to this spawnPoint. Destroying gate to keep game playable.", this);
				Object.Destroy(gate);
			}
			else
			{
				AddKeyHolder();
			}
		}
		if ((bool)spawnedUnit)
		{
			spawnedUnit.layer = gameLayer;
			spawnedUnit.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z);
			UnitStats unitStats = ItemUtil.GetItemStats(spawnedUnit) as UnitStats;
			UnitStats parentStats = GetComponentInParent<UnitStats>();
			bool isMinion = UnitUtil.IsMinion(spawnedUnit);
			// The level comes from the plot only for minions or flagged heroes, and only when the
			// parent FixedLevel is above 1.
			if ((isMinion || setHeroLevelFromPlotLevel) && parentStats != null && parentStats.FixedLevel > 1)
			{
				int fixedLevel = parentStats.FixedLevel;
				int unitLevelBasedOnPlotLevel = GetUnitLevelBasedOnPlotLevel(fixedLevel);
				ChangeOverrideLevel(unitLevelBasedOnPlotLevel);
			}
			int abilitySpellPointCost = ActiveAbilityUtil.GetAbilitySpellPointCost(spawnedUnit);
			unitStats.SpellPoints = abilitySpellPointCost;
			unitStats.StartingSpellPoints = abilitySpellPointCost;
			bool isInKeep = false;
			if (parentStats != null)
			{
				isInKeep = BuildingItemUtil.IsKeep(parentStats.model);
			}
			// Also applies an overrideLevel set in the inspector, even when the plot-level step
			// above did not run.
			if (overrideLevel > 0 && (isMinion || setHeroLevelFromPlotLevel))
			{
				(unitStats.model as ExperientialItemModel).level = overrideLevel;
			}
			// These are the default head sizes and boss scale. A SpecificBossScale on this object
			// replaces them for bosses only.
			float unscaledHeadSizeY = 1.44f;
			float unscaledHeadSizeXZ = 1.44f;
			float bossScale = 1.58f;
			SpecificBossScale specificBossScale = base.gameObject.GetComponent<SpecificBossScale>();
			if (IsBoss && specificBossScale != null)
			{
				bossScale = specificBossScale.bossScale;
				unscaledHeadSizeY = specificBossScale.unscaledHeadSizeY;
				unscaledHeadSizeXZ = specificBossScale.unscaledHeadSizeXZ;
			}
			bool isAssaultScene = GameHelper.GetSceneController() is AssaultSceneController;
			if (isAssaultScene)
			{
				GridFootprint gridFootprint = base.gameObject.GetComponentInParent<GridFootprint>();
				GameObject plot = null;
				if (gridFootprint != null)
				{
					plot = gridFootprint.gameObject;
				}
				if (plot != null)
				{
					SpawnedFromPlot spawnedFromPlot = spawnedUnit.GetOrCreateComponent<SpawnedFromPlot>();
					spawnedFromPlot.plot = plot;
					spawnedFromPlot.spawnPoint = this;
				}
				spawnedUnit.transform.parent = GameHelper.GetCityGameObject().transform;
				if (IsBoss)
				{
					spawnedUnit.tag = "Boss";
					if ((bool)unitStats)
					{
						// The modifier is the inverse of the body scale. With the default 1.58 it
						// is about 0.633.
						unitStats.SetMoveSpeedModifier(1f / bossScale);
						unitStats.BaseMass *= bossStatBoost;
						unitStats.BaseAggroRadius *= 2f;
					}
					if (MonoBehaviourSingleton<UserManager>.instance.battleManifest != null)
					{
						int keepBossLevelBuff = MonoBehaviourSingleton<UserManager>.instance.battleManifest.keepBossLevelBuff;
						(unitStats.model as ExperientialItemModel).level += keepBossLevelBuff;
					}
				}
				// Units spawned inside a keep are tracked by BossBattleEnemyGroup on the game
				// manager.
				if (isInKeep)
				{
					BossBattleEnemyGroup bossBattleEnemyGroup = GameHelper.GetGameManager().GetOrCreateComponent<BossBattleEnemyGroup>();
					if ((bool)previousUnit)
					{
						bossBattleEnemyGroup.RemoveEnemy(previousUnit);
					}
					bossBattleEnemyGroup.AddEnemy(spawnedUnit);
				}
				if (IsAmbush)
				{
					// Stays inactive until TriggerAmbush turns it back on.
					spawnedUnit.SetActive(false);
				}
			}
			else
			{
				spawnedUnit.transform.parent = base.transform.parent;
			}
			if (IsBoss)
			{
				spawnedUnit.transform.localScale = new Vector3(bossScale, bossScale, bossScale);
				Transform headTransform = spawnedUnit.transform.FindInChildren("mixamorig:Head");
				if (headTransform != null)
				{
					GameObject head = headTransform.gameObject;
					if (head != null)
					{
						// Each head axis is divided by the body scale, so the head's final size is
						// the unscaled value. For example, 1.44 / 1.58 ≈ 0.911 locally, and 0.911
						// × 1.58 gives back 1.44.
						head.transform.localScale = new Vector3(unscaledHeadSizeXZ / bossScale, unscaledHeadSizeY / bossScale, unscaledHeadSizeXZ / bossScale);
					}
				}
			}
			Attack attack = spawnedUnit.GetComponent<Attack>();
			if ((bool)attack)
			{
				attack.TargetMask = targetLayerMask;
			}
			Animator animator = spawnedUnit.GetComponent<Animator>();
			// This call assumes every spawned unit has an Animator.
			animator.Play(AnimatorState);
			spawnedUnit.transform.rotation = base.gameObject.transform.rotation;
			if (unitModel != null && !string.IsNullOrEmpty(unitModel.name))
			{
				// Defender items from the battle manifest are used only in assault scenes.
				// Elsewhere, or when there is no manifest, null is passed.
				ItemModelList defenderItems = ((!isAssaultScene || MonoBehaviourSingleton<UserManager>.instance.battleManifest == null) ? null : MonoBehaviourSingleton<UserManager>.instance.battleManifest.defenderItems);
				Provision.AttachEquipment(spawnedUnit, defenderItems);
			}
			else if (!string.IsNullOrEmpty(Weapon))
			{
				Provision.AttachGenericWeapon(spawnedUnit, Weapon);
			}
			PlayMakerFSM playMakerFSM = spawnedUnit.GetPlayMakerFSM(PlayMakerFsmName.NPC);
			if ((bool)playMakerFSM)
			{
				playMakerFSM.enabled = true;
			}
			if (BattleManager.instance != null)
			{
				BattleManager.instance.AddUnitStatsModifiers(spawnedUnit);
				BattleManager.instance.RegisterUnitForBattle(spawnedUnit);
			}
		}
		else if (!hasNoUnitSource)
		{
			Debug.LogWarning("Failed to instantiate unit.");
		}
	}

	public void DestroySpawn()
	{
		if (spawnedUnit != null)
		{
			Object.Destroy(spawnedUnit);
			spawnedUnit = null;
		}
	}

	/// <summary>
	/// Lets go of the spawned unit, so that the next spawn leaves it in the battle.
	/// </summary>
	public void DetachSpawn()
	{
		spawnedUnit = null;
	}

	public void TriggerAmbush(int frameDelay)
	{
		StartCoroutine(OnTriggerAmbush(frameDelay));
	}

	private IEnumerator OnTriggerAmbush(int frameDelay)
	{
		int frameCount = 0;
		// A frameDelay of zero or less skips the wait entirely.
		while (frameCount < frameDelay)
		{
			yield return null;
			frameCount++;
		}
		if (spawnedUnit != null)
		{
			spawnedUnit.SetActive(true);
			GameEventData eventData = new GameEventData
			{
				sender = base.gameObject,
				receiver = spawnedUnit,
				eventName = "UNIT_SPAWNED"
			};
			GameEventUtil.SendGameObjectEvent(eventData);
			// Turning the unit back on resets its Animator, so the set state is played again one
			// frame later.
			yield return null;
			if (spawnedUnit != null && !string.IsNullOrEmpty(AnimatorState))
			{
				Animator animator = spawnedUnit.GetComponent<Animator>();
				if (animator != null)
				{
					animator.Play(AnimatorState);
				}
			}
			PFX.Notify(base.gameObject, "UNIT_SPAWNED");
		}
	}
}
