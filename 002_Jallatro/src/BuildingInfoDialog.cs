/*
 * Fills a Unity dialog that describes a building, either as it stands or as a preview of its next
 * upgrade. Populate stores the building and the upgrade flag, then sets the icon, the name with
 * its level and the description. It then gathers attribute rows from the storage, harvest, keep,
 * buff, tower-stat and XP helpers and creates one prefab row for each non-null model. In upgrade
 * mode the helpers compare current values with the upgrade's finished-prefab config and add
 * "+delta" text only when a value grows; Populate also gates the accept button on player level and
 * keep level and lists the resource and time costs. Populate must run before the accept button is
 * used, because the accept handler upgrades the stored building.
 */
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Serialization;
using Jallatro.Utils;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuildingInfoDialog : BaseDialog
{
    public Image iconImage;
    public Text itemName;
    public Text description;
    public LayoutGroup attributeLayout;
    public GameObject attributeItemPrefab;
    public LayoutGroup costLayout;
    public GameObject costItemPrefab;
    /// <summary>
    /// Only ever activated here and never hidden, so its starting visibility comes from the prefab.
    /// </summary>
    public Text requiredPlayerLevelText;
    public Button upgradeKeepButton;
    public Text upgradeKeepText;

    /// <summary>
    /// Set by Populate; the accept handler and every attribute helper read components from this
    /// object.
    /// </summary>
    GameObject m_buildingItem = null;
    /// <summary>
    /// Chooses preview mode over plain info mode. It changes the title, the cost list, the "+delta"
    /// texts and whether the accept button is shown.
    /// </summary>
    bool m_isUpgrade = false;

    protected override void Start()
    {
        base.Start ();
        // Enables the base dialog's close button, so the dialog can be dismissed whatever Populate
        // later does to the accept button.
        SetCloseButtonInteractable (true);
    }

    public override void OnAcceptButtonClick()
    {
        // Does nothing in plain info mode or before Populate has stored a building. This dialog is
        // passed along with the building's upgrade component.
        if( m_buildingItem &&
            m_isUpgrade )
        {
            UpgradableObjectBehaviour upgradeComponent = m_buildingItem.GetComponent<UpgradableObjectBehaviour>();
            UpgradeHelper.instance.UpgradeBuilding(upgradeComponent, this);
        }
    }

    public void Populate(GameObject buildingItem, bool isUpgrade = false)
    {
        m_buildingItem = buildingItem;
        m_isUpgrade = isUpgrade;

        // Set title based on whether or not this is an upgrade
        if( m_isUpgrade )
        {
            // In info mode the title is left as set by the base dialog and the cost list is hidden
            // instead. Upgrade mode leaves costLayout in whatever active state it already has.
            SetTitleText( LocalizationHelper.Instance.GetPrefixedText("BuildingInfoDialog_Upgrade", "DialogTitle_") );
        }
        else if( costLayout )
        {
            costLayout.gameObject.SetActive(false);
        }

        if( m_buildingItem != null )
        {
            // Get whether or not this is a keep
            bool isKeep = false;
            bool isTower = false;
            // When no ItemStats is found, isKeep and isTower stay false and stats stays null. The
            // keep helper reads stats only when isKeep is true, so it never sees a null stats.
            ItemStats stats = ItemUtil.GetItemStats( m_buildingItem, false );
            if( stats )
            {
                isKeep = BuildingItemUtil.IsKeep( stats.model );
                isTower = BuildingItemUtil.IsTower( stats.model );
            }

            // Get upgradable component
            UpgradableObjectBehaviour upgradeComponent = null;
            // Stays empty unless this is an upgrade and the building has an upgrade component.
            // Every helper treats an empty name as "no next-level data" and adds no delta text.
            string upgradePrefabName = string.Empty;
            if( m_isUpgrade )
            {
                upgradeComponent = m_buildingItem.GetComponent<UpgradableObjectBehaviour>();
                if( upgradeComponent != null )
                {
                    upgradePrefabName = upgradeComponent.FinishedName;
                }
            }

            if( iconImage )
            {
                iconImage.sprite = SpriteHelper.instance.GetItemIcon(m_buildingItem.name);
            }

            // Set title
            string itemNameString = LocalizationHelper.Instance.GetItemName(m_buildingItem.name);
            string levelString = string.Empty;
            if( m_isUpgrade )
            {
                // Indicate what level we are upgrading to
                int upgradeLevel = m_buildingItem.GetComponent<UnitStats>().FixedLevel+1;
                levelString = LocalizationHelper.Instance.GetText("MessageUpgradeItem",
                    new Dictionary<string, string>(){ {"level", upgradeLevel.ToString()} } );
            }
            else
            {
                // Indicate the current item level 
                int currentLevel = m_buildingItem.GetComponent<UnitStats>().FixedLevel;
                levelString = LocalizationHelper.Instance.GetText("Level",
                    new Dictionary<string, string>(){ {"level", currentLevel.ToString()} } );
            }

            if( itemName )
            {
                // Combined as "<localized name> - <level text>"; both parts are always built, even
                // when this label is missing.
                itemName.text = itemNameString + " - " + levelString;
            }

            // Set description
            if( description )
            {
                description.text = LocalizationHelper.Instance.GetItemText(m_buildingItem.name, "ItemDescription_");
            }

            // Get attribute models
            List<InfoAttributeModel> attributeModels = new List<InfoAttributeModel>();

            // Storage attributes
            attributeModels.AddRange( GetStorageInfoAttributeModels(upgradePrefabName) );

            // Harvest attributes
            attributeModels.AddRange( GetHarvestInfoAttributeModels(upgradePrefabName) );

            // Keep attributes
            attributeModels.AddRange( GetKeepInfoAttributeModels(isKeep, stats) );

            // Buff attributes
            attributeModels.AddRange( GetBuffInfoAttributeModels(upgradePrefabName) );

            // Add tower specific attribute models
            if(isTower)
            {
                UnitStats towerStats = GetTowerStats( m_buildingItem );
                if( towerStats != null )
                {
                    // Attack
                    int attack = (int)towerStats.AttackDamage;
                    // The next values stay 0 outside the upgrade preview.
                    // CreateStatInfoAttributeModel then adds no delta, because 0 is never greater
                    // than a non-negative current value.
                    int nextAttack = 0;
                    // Armor
                    int armor = (int)towerStats.Armor;
                    int nextArmor = 0;
                    // Hit Points
                    int hitPoints = (int)towerStats.MaxHitPoints;
                    int nextHitPoints = 0;

                    if( m_isUpgrade &&
                        !string.IsNullOrEmpty(upgradePrefabName) )
                    {
                        // Upgade item level
                        int newLevel = (stats.FixedLevel+1);
                        // The next building level is converted into the level the spawned tower
                        // unit would have. That unit level, not the building level, is what is
                        // written into the model.
                        int newPlotLevel = SpawnPoint.GetUnitLevelBasedOnPlotLevel(newLevel);
                        ExperientialItemModel model = towerStats.model as ExperientialItemModel;
                        int currentModelLevel = model.level;
                        // The tower unit's model level is swapped for the next level only while
                        // the three stats below are read. The original level is written back right
                        // after, so the live unit keeps its level.
                        model.level = newPlotLevel;

                        // Attack
                        nextAttack = (int)towerStats.AttackDamage;
                        // Armor
                        nextArmor = (int)towerStats.Armor;
                        // Hit Points
                        nextHitPoints = (int)towerStats.MaxHitPoints;

                        // Revert states
                        model.level = currentModelLevel;
                    }

                    attributeModels.Add( CreateStatInfoAttributeModel("Attack", "AttackIcon", attack, nextAttack) );
                    attributeModels.Add( CreateStatInfoAttributeModel("Defense", "DefenseIcon", armor, nextArmor) );
                    attributeModels.Add( CreateStatInfoAttributeModel("Hitpoints", "HealthIcon", hitPoints, nextHitPoints) );
                }
            }

            InfoAttributeModel xpModel = GetXPInfoAttributeModel(upgradeComponent);
            if( xpModel != null )
            {
                attributeModels.Add(xpModel);
            }

            // Populate attributes
            if( attributeLayout &&
                attributeItemPrefab &&
                attributeModels.Count > 0 )
            {
                // Clear out existing attributes
                GameObjectUtil.DestroyChildren(attributeLayout.gameObject);

                // Counts only the rows actually created, so the strips alternate over visible
                // rows: row 1 has no strip, row 2 has one, row 3 has none, and so on.
                int attributeItemIndex = 0;
                foreach(InfoAttributeModel attributeModel in attributeModels)
                {
                    if( attributeModel != null )
                    {
                        attributeItemIndex++;

                        GameObject attributeItemObject = UIUtil.AddChild(attributeLayout.gameObject, attributeItemPrefab);
                        InfoAttributeItem attributeItemBehaviour = attributeItemObject.GetComponent<InfoAttributeItem>();
                        if( attributeItemBehaviour != null )
                        {
                            attributeItemBehaviour.isUpgrade = m_isUpgrade;
                            attributeItemBehaviour.model = attributeModel;
                            attributeItemBehaviour.showBackgroundStrip = attributeItemIndex % 2 == 0;

                            attributeItemBehaviour.Refresh();
                        }
                    }
                }
            }

            // An upgrade that is already running sends control to the else branch below, which
            // hides the accept button and shows no costs.
            bool isUpgradeProcessing = false;
            if( upgradeComponent != null &&
                upgradeComponent.IsInProgress() )
            {
                isUpgradeProcessing = true;
            }

            // The player-level check comes first. When both limits apply, only the level message
            // appears. The cost list is filled in either case.
            if( m_isUpgrade &&
                !isUpgradeProcessing )
            {
                // Check level requirement
                if( upgradeComponent.RequiredUserLevel > 0 &&
                    UserHelper.instance.GetLevel() < upgradeComponent.RequiredUserLevel )
                {
                    acceptButton.interactable = false;
                    acceptButton.gameObject.SetActive(false);

                    requiredPlayerLevelText.gameObject.SetActive(true);
                    requiredPlayerLevelText.text = LocalizationHelper.Instance.GetText("Upgrade_RequiredUserLevel", new Dictionary<string, string>(){ {"level", upgradeComponent.RequiredUserLevel.ToString()} } );
                }
                else if( !isKeep &&
                         BuildingLimitHelper.instance.HasReachedKeepLevel(stats.model.name) )
                {
                    // They have reached the keep level and need to upgrade the keep
                    acceptButton.interactable = false;
                    acceptButton.gameObject.SetActive(false);

                    upgradeKeepButton.gameObject.SetActive(true);
                    upgradeKeepText.gameObject.SetActive(true);

                    // The button text asks for one level above the current keep; for example, keep
                    // level 2 gives "3".
                    string keepUpgradeLevel = (ItemHelper.instance.GetKeepLevel()+1).ToString();
                    upgradeKeepText.text = LocalizationHelper.Instance.GetText("Upgrade_Keep", new Dictionary<string, string>(){ {"level", keepUpgradeLevel} } );
                }

                // Set resource costs
                if( costLayout &&
                    costItemPrefab &&
                    upgradeComponent )
                {
                    // Rebuilt on each populate: one row for each resource cost, then one final row
                    // for the build time. "{0:n0}" adds group separators for the current culture,
                    // so 12500 shows as "12,500" under en-US.
                    GameObjectUtil.DestroyChildren( costLayout.gameObject );

                    GameObject costObject = null;
                    IconAndLabelBehaviour costBehaviour = null;
                    foreach(KeyValuePair<string, int> kvp in upgradeComponent.ResourceCosts)
                    {
                        costObject = UIUtil.AddChild(costLayout.gameObject, costItemPrefab);
                        costBehaviour = costObject.GetComponent<IconAndLabelBehaviour>();
                        if( costBehaviour != null )
                        {
                            costBehaviour.iconSprite = SpriteHelper.instance.GetResourceIconSprite( kvp.Key );
                            costBehaviour.labelText = String.Format("{0:n0}", kvp.Value);
                        }
                    }

                    // Add build time cost
                    costObject = UIUtil.AddChild(costLayout.gameObject, costItemPrefab);
                    costBehaviour = costObject.GetComponent<IconAndLabelBehaviour>();
                    if( costBehaviour != null )
                    {
                        costBehaviour.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/attributes/TimeIcon");
                        costBehaviour.labelText = TimeUtil.FormatTimeRemaining(upgradeComponent.Period);
                    }
                }
            }
            else
            {
                // Hide accept button
                acceptButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tower stats come from the unit spawned by the first SpawnPoint on the building or its
    /// children, not from the building. Returns null if there is no spawn point, no spawned unit,
    /// or no UnitStats on that unit.
    /// </summary>
    UnitStats GetTowerStats(GameObject item)
    {
        UnitStats unitStats = null;

        SpawnPoint spawnPoint = item.GetComponentInChildren<SpawnPoint>();
        if( spawnPoint != null )
        {
            GameObject spawnedUnit = spawnPoint.spawnedUnit;
            if( spawnedUnit != null )
            {
                unitStats = spawnedUnit.GetComponent<UnitStats>();
            }
        }

        return unitStats;
    }

    /// <summary>
    /// When the upgrade in progress belongs to the keep, this pays to finish the keep's
    /// construction at once. Otherwise it opens a second BuildingInfoDialog for the keep in upgrade
    /// mode. This dialog is not closed here.
    /// </summary>
    public void OnUpgradeKeepClick()
    {
        GameObject keep = GameHelper.GetKeep();
        UpgradableObjectBehaviour upgradeComponent = UpgradeHelper.instance.upgradeInProgress;
        if( upgradeComponent != null &&
            upgradeComponent.gameObject == keep )
        {
            ConstructableObjectBehaviour constructionComponent = upgradeComponent.gameObject.GetComponent<ConstructableObjectBehaviour>();
            if( constructionComponent != null )
            {
                constructionComponent.PayToCompleteConstruction(false);
            }
        }
        else
        {
            BuildingInfoDialog dialog = DialogManager.instance.DisplayDialog<BuildingInfoDialog>();
            if( dialog )
            {
                dialog.Populate(keep, true);
            }
        }
    }

    InfoAttributeModel CreateStatInfoAttributeModel(string name, string iconName, int current, int next)
    {
        // The name is used as the label as given, without the localization lookup that
        // GetInfoAttributeModel applies.
        InfoAttributeModel model = new InfoAttributeModel(name, iconName, string.Format("{0:n0}", current) );

        // A delta is shown only when the value rises. For example, current 120 and next 150 give
        // "+30"; next 0 or next 100 shows no delta.
        if( next > current )
        {
            // Get the delta of next - current
            int upgradeValue = Convert.ToInt32(next) - current;
            if( upgradeValue > 0 )
            {
                model.upgradeValueText = "+" + string.Format("{0:n0}", upgradeValue);
            }
        }

        return model;
    }

    /// <summary>
    /// Reads the named field or property by reflection and expects a boxed int. Returns null when
    /// the component or the value is null, and those nulls are filtered out later when rows are
    /// built.
    /// </summary>
    InfoAttributeModel GetInfoAttributeModel(string labelKey, string iconName, object component, string attributeName, string upgradePrefabName)
    {
        InfoAttributeModel model = null;

        if( component != null )
        {
            object val = ReflectionUtil.GetFieldOrPropertyValue(component, attributeName);
            if( val != null )
            {
                int parsedValue = (int)val;
                model = new InfoAttributeModel( LocalizationHelper.Instance.GetPrefixedText(labelKey, "AttributeName_"), iconName, string.Format("{0:n0}", parsedValue));

                if( m_isUpgrade &&
                    !string.IsNullOrEmpty(upgradePrefabName) )
                {
                    // The next-level config is looked up by the upgrade prefab name and the
                    // component's type name. It is expected to hold the attribute as a boxed long.
                    Dictionary<string, object> valueDict = ItemUtil.GetComponentConfig(upgradePrefabName, component.GetType().Name);
                    if( valueDict != null )
                    {
                        long upgradeValue = (long)valueDict[attributeName];
                        // For example, current 500 and upgrade config 800 give "+300"; an equal or
                        // lower upgrade value adds no text.
                        int deltaValue = Convert.ToInt32(upgradeValue) - parsedValue;
                        if( deltaValue > 0 )
                        {
                            model.upgradeValueText = "+" + string.Format("{0:n0}", deltaValue);
                        }
                    }
                }
            }
        }

        return model;
    }

    /// <summary>
    /// Builds one row for each ItemStat with a positive multiplier now or after the upgrade. These
    /// rows get an icon and values but no label text.
    /// </summary>
    List<InfoAttributeModel> GetBuffInfoAttributeModels(string upgradePrefabName)
    {
        List<InfoAttributeModel> models = new List<InfoAttributeModel>();

        BuffBuildingBehaviour buffBehaviour = m_buildingItem.GetComponent<BuffBuildingBehaviour>();
        if( buffBehaviour != null )
        {
            // Check if this is an upgrade and it has buff specific data tied to the new upgrade
            Dictionary<ItemStat,float> upgradeBuffStats = null;
            if( m_isUpgrade &&
                !string.IsNullOrEmpty(upgradePrefabName) )
            {
                // Convert possibility of having next level buff data
                Dictionary<string, object> valueDict = ItemUtil.GetComponentConfig(upgradePrefabName, buffBehaviour.GetType().Name);
                if( valueDict != null )
                {
                    TypeConverter detailedUpgradeInfoConverter = new EnumDictionaryTypeConverter<ItemStat, float>();
                    // The raw "StatMultipliers" config value is converted into a stat-keyed
                    // dictionary. If the result is not that type, the as-cast yields null and no
                    // buff deltas are shown.
                    upgradeBuffStats = detailedUpgradeInfoConverter.ConvertFrom( valueDict["StatMultipliers"] ) as Dictionary<ItemStat, float>;
                }
            }

            // Loop through stat multipliers and retrieve icon and current values from behaviour
            foreach(ItemStat itemStat in EnumUtil.GetValues<ItemStat>())
            {
                // Determine if this stat has a buff bonus (or if next level exists and has a buff bonus too)
                float statMultiplier = (buffBehaviour.StatMultipliers != null && buffBehaviour.StatMultipliers.ContainsKey(itemStat)) ? buffBehaviour.StatMultipliers[itemStat] : 0;
                // A stat that is missing from either dictionary counts as 0. A stat that exists
                // only after the upgrade still gets a row, with a current value of 0.
                float upgradeStatMultiplier = (upgradeBuffStats != null && upgradeBuffStats.ContainsKey(itemStat)) ? upgradeBuffStats[itemStat] : 0;
                if( statMultiplier > 0 ||
                    upgradeStatMultiplier > 0 )
                {
                    // Create attribute model
                    InfoAttributeModel attributeModel = new InfoAttributeModel();
                    attributeModel.iconName = SpriteHelper.instance.GetItemStatIconPath(itemStat);

                    // Get the current multiplier value
                    attributeModel.currentValueText = (statMultiplier/100f).ToString("P1");

                    if( upgradeStatMultiplier > 0 )
                    {
                        // Get the delta of next - current
                        float upgradeValue = upgradeStatMultiplier - statMultiplier;
                        if( upgradeValue > 0 )
                        {
                            attributeModel.upgradeValueText = "+"+(upgradeValue/100f).ToString("P1");
                        }
                    }

                    // Add models to list
                    models.Add(attributeModel);
                }
            }
        }

        return models;
    }

    /// <summary>
    /// Adds rows only for the keep: the road limit and the gate limit at the current keep level,
    /// each with a delta for the next level. Other buildings get an empty list.
    /// </summary>
    List<InfoAttributeModel> GetKeepInfoAttributeModels(bool isKeep, ItemStats stats)
    {
        List<InfoAttributeModel> models = new List<InfoAttributeModel>();

        // Keep specific upgrades
        if( isKeep )
        {
            // Road limit upgrade
            InfoAttributeModel roadLimitAttributeModel = new InfoAttributeModel();
            int currentRoadLevelLimit = RoadHelper.instance.GetKeepLevelLimit(stats.FixedLevel);
            int upgradeRoadLevelLimit = RoadHelper.instance.GetKeepLevelLimit(stats.FixedLevel+1);
            roadLimitAttributeModel.currentValueText = currentRoadLevelLimit.ToString();
            if( upgradeRoadLevelLimit > currentRoadLevelLimit )
            {
                // For example, a road limit of 10 now and 12 at the next level shows "10" with
                // "+2".
                roadLimitAttributeModel.upgradeValueText = "+"+(upgradeRoadLevelLimit-currentRoadLevelLimit);
            }
            roadLimitAttributeModel.iconName = "gui/icons/RoadIcon";
            models.Add( roadLimitAttributeModel );

            // Gate limit upgrade
            InfoAttributeModel gateLimitAttributeModel = new InfoAttributeModel();
            // The road-named variables are reused here for the gate limits.
            currentRoadLevelLimit = GateHelper.instance.GetLevelLimit(stats.FixedLevel);
            upgradeRoadLevelLimit = GateHelper.instance.GetLevelLimit(stats.FixedLevel+1);
            gateLimitAttributeModel.currentValueText = currentRoadLevelLimit.ToString();
            if( upgradeRoadLevelLimit > currentRoadLevelLimit )
            {
                gateLimitAttributeModel.upgradeValueText = "+"+(upgradeRoadLevelLimit-currentRoadLevelLimit);
            }
            gateLimitAttributeModel.iconName = "gui/icons/buttons/GateUpIcon";
            models.Add( gateLimitAttributeModel );
        }

        return models;
    }

    /// <summary>
    /// Adds two rows for buildings that harvest resources: the maximum held amount and the amount
    /// per hour. Both use the icon of the harvested resource type. The first row can be null when
    /// the reflected value is missing.
    /// </summary>
    List<InfoAttributeModel> GetHarvestInfoAttributeModels(string upgradePrefabName)
    {
        List<InfoAttributeModel> models = new List<InfoAttributeModel>();

        if( m_buildingItem != null )
        {
            HarvestableObjectBehaviour harvestBehaviour = m_buildingItem.GetComponent<HarvestableObjectBehaviour>();
            if( harvestBehaviour != null )
            {
                // Without a BuildingItemModel no harvest rows are added, even if the harvest
                // component exists.
                BuildingItemModel itemModel = ItemUtil.GetItemModel(m_buildingItem, false) as BuildingItemModel;
                if( itemModel != null )
                {
                    string iconName = SpriteHelper.instance.GetResourceIconSpriteName( harvestBehaviour.Type );

                    // Storage max amount
                    models.Add( GetInfoAttributeModel("HarvestMaxAmount", iconName, harvestBehaviour, "MaxAmount", upgradePrefabName) );

                    // Harvest amount per hour
                    int resourcesPerHour = ResourceHelper.instance.GetHarvestAmountPerHour(itemModel.name);

                    InfoAttributeModel harvestPerHourModel = new InfoAttributeModel(LocalizationHelper.Instance.GetPrefixedText("HarvestAmountPerHour", "AttributeName_"), iconName, string.Format("{0:n0}", resourcesPerHour));
                    if( m_isUpgrade &&
                        !string.IsNullOrEmpty(upgradePrefabName) )
                    {
                        // The next rate is looked up by the upgrade prefab name, while the current
                        // rate uses the item model's name. Only an increase is shown.
                        int upgradeValue = ResourceHelper.instance.GetHarvestAmountPerHour(upgradePrefabName);
                        int deltaValue = upgradeValue - resourcesPerHour;
                        if( deltaValue > 0 )
                        {
                            harvestPerHourModel.upgradeValueText = "+" + string.Format("{0:n0}", deltaValue);
                        }
                    }
                    models.Add(harvestPerHourModel);
                }
            }
        }

        return models;
    }

    /// <summary>
    /// Adds a row for each resource type that buildings can store, when the current or the
    /// next-level maximum is positive. Each row shows the current maximum.
    /// </summary>
    List<InfoAttributeModel> GetStorageInfoAttributeModels(string upgradePrefabName)
    {
        List<InfoAttributeModel> models = new List<InfoAttributeModel>();

        // Get model info
        StorageObjectBehaviour storageComponent = m_buildingItem.GetComponent<StorageObjectBehaviour>();
        if( storageComponent != null )
        {
            // Check if this is an upgrade and it has storage specific data tied to the new upgrade
            Dictionary<string,int> upgradeMaxAmounts = null;
            if( m_isUpgrade &&
                !string.IsNullOrEmpty(upgradePrefabName) )
            {
                // Convert possibility of having next level storage data
                Dictionary<string, object> valueDict = ItemUtil.GetComponentConfig(upgradePrefabName, storageComponent.GetType().Name);
                if( valueDict != null )
                {
                    DictionaryTypeConverter<string, int> detailedUpgradeInfoConverter = new DictionaryTypeConverter<string, int>();
                    // The raw "MaxAmounts" config value is converted into a resource-keyed
                    // dictionary; a failed as-cast leaves it null and shows no deltas.
                    upgradeMaxAmounts = detailedUpgradeInfoConverter.ConvertFrom( valueDict["MaxAmounts"] ) as Dictionary<string, int>;
                }
            }

            // Loop through all resources types supported in storage and create a model for each resource
            List<string> resourceTypes = ResourceHelper.instance.resourceTypesStoredInBuildings;
            foreach(string resourceType in resourceTypes)
            {
                // Determine if this resource has a max amount (or if next level exists and has a max amount too)
                int maxAmount = storageComponent.GetMaxAmount( resourceType );
                int upgradeMaxAmount = (upgradeMaxAmounts != null && upgradeMaxAmounts.ContainsKey(resourceType)) ? upgradeMaxAmounts[resourceType] : 0;
                if( maxAmount > 0 ||
                    upgradeMaxAmount > 0 )
                {
                    // Create attribute model
                    InfoAttributeModel attributeModel = new InfoAttributeModel(LocalizationHelper.Instance.GetPrefixedText("StorageMaxAmount", "AttributeName_"), SpriteHelper.instance.GetResourceIconSpriteName(resourceType), string.Format("{0:n0}", maxAmount) );
                    if( upgradeMaxAmount > 0 )
                    {
                        // Get the delta of next - current
                        int upgradeValue = upgradeMaxAmount - maxAmount;
                        if( upgradeValue > 0 )
                        {
                            attributeModel.upgradeValueText = "+" + string.Format("{0:n0}", upgradeValue);
                        }
                    }

                    // Add models to list
                    models.Add(attributeModel);
                }
            }
        }

        return models;
    }

    /// <summary>
    /// Returns a row only when an upgrade component exists, which Populate supplies only in upgrade
    /// mode, and its XPReward is positive. The row has an icon and an upgrade text but no current
    /// value.
    /// </summary>
    InfoAttributeModel GetXPInfoAttributeModel(UpgradableObjectBehaviour upgradeComponent)
    {
        InfoAttributeModel model = null;

        if( upgradeComponent &&
            upgradeComponent.XPReward > 0 )
        {
            model = new InfoAttributeModel();
            model.iconName = "gui/icons/resources/XPIcon";

            // Apply user xp boots
            int xpReward = upgradeComponent.XPReward;
            // The active "UserXP" bonus is applied and the result is cut to an int, so a boosted
            // value of 62.5 would show as "+62".
            xpReward = (int)BonusHelper.instance.ApplyActiveBonus("UserXP", xpReward);

            model.upgradeValueText = "+" + xpReward;
        }

        return model;
    }
}
