/*
 * Shows the player's owned items of one model type as a grid of selectable cards. The grid can be
 * narrowed by saved filter flags, and each card can carry interactability hints. Populate stops
 * any fill still running and starts PopulateAsync as a coroutine, which stores its arguments so
 * that OnUnstack and Refresh can rebuild the same view later. Each model goes through
 * IsExperientialItemFiltered and UpdateExperientialItemInteractibility into an
 * ExperientialItemSelectEntry, and each entry becomes a grid item whose clicks are forwarded to
 * gridItemClickListeners. Filter flags are saved per filter id through GetLocalFilter and
 * SetLocalFilter, which FilterListDialog also calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExperientialItemSelectDialog : BaseDialog
{
    //============================================================================================================//
    //===================================(                         )================================================//
    //===================================( VARIABLES & DECLARATIONS )================================================//
    //===================================(                         )================================================//
    //============================================================================================================//

    [Flags]
    public enum InteractableOption
    {
        /// <summary>
        /// Zero means no interactability restriction, and HasInteractableOption(All) is true for
        /// any set because masking with 0 gives 0.
        /// </summary>
        All = 0,
        /// <summary>
        /// Greys out units that are currently in the squad and labels them with the in-party text.
        /// </summary>
        NotInSquad = 1,
        /// <summary>
        /// Asks the experiential item helper for a rank-up match among all items of the type, and
        /// flags the entry for a yellow dot when one exists.
        /// </summary>
        YellowDotRankUpMatch = 1 << 1
    }

    /// <summary>
    /// Active only when PVP is unlocked; while it is visible, its filterId decides which stored
    /// filter OnUnstack reads.
    /// </summary>
    public ItemFilterPanel filterPanel;

    public Text scrollLabel;

    /// <summary>
    /// Shows the owned count over the inventory maximum for the type, and turns red at or above the
    /// cap.
    /// </summary>
    public Text limitsLabel;

    public GridLayoutGroup itemsGrid;
    public GameObject gridItemPrefab;
    /// <summary>
    /// Chooses the title and empty-list text keys, and is also the click action copied onto every
    /// grid item created here.
    /// </summary>
    public ExperientialItemGridItem.Action gridItemClickAction = ExperientialItemGridItem.Action.Info;

    /// <summary>
    /// Captured in Awake from the label so the colour can be restored when the count drops below
    /// the cap.
    /// </summary>
    private Color m_limitsLabelOriginalColor;
    private Color m_limitsLabelReachedColor = Color.red;

    /// <summary>
    /// These four fields hold the last arguments seen by PopulateAsync, kept so OnUnstack and
    /// Refresh can rebuild the same listing.
    /// </summary>
    private Type m_itemType;
    private FilterOption m_filterOptions;
    private InteractableOption m_interactableOptions;
    private string m_filterId;
    /// <summary>
    /// Handle to the fill in progress; each Populate stops it before starting a new one, so two
    /// fills never add to the grid at the same time.
    /// </summary>
    private Coroutine m_populateCoroutine;

    /// <summary>
    /// Raised through OnGridItemClick by every grid item this dialog creates.
    /// </summary>
    public event ExperientialItemGridItem.ButtonClickDelegate gridItemClickListeners;

    //============================================================================================================//
    //=====================================(                      )===============================================//
    //=====================================( UNITY BEHAVIOUR FUNCS )===============================================//
    //=====================================(                      )===============================================//
    //============================================================================================================//

    protected override void Awake()
    {
        base.Awake();

        // Read before any populate recolours the label, since this is the value restored below the
        // cap.
        m_limitsLabelOriginalColor = limitsLabel.color;
        // The filter panel appears only when PVP is unlocked, and its visibility later decides
        // which refresh path OnUnstack takes.
        if (Jallatro.Helpers.PVPHelper.instance.IsPVPUnlocked(null))
        {
            filterPanel.gameObject.SetActive(true);
        }
        else
        {
            filterPanel.gameObject.SetActive(false);
        }
    }

    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        // When a dialog above this one closes with a refresh, the list is rebuilt. With the panel
        // visible, the filter is re-read from local storage under the panel's id, so options saved
        // while the upper dialog was open are applied; otherwise the remembered options are
        // reused.
        if (refreshDialog)
        {
            if (filterPanel != null && filterPanel.gameObject.activeInHierarchy)
            {
                this.Populate(m_itemType, filterPanel.filterId, m_interactableOptions);
            }
            else
            {
                this.Populate(m_itemType, m_filterOptions, m_interactableOptions);
            }
        }
    }

    //============================================================================================================//
    //============================================(                 )=============================================//
    //============================================( LISTENER HANDLER )=============================================//
    //============================================(                 )=============================================//
    //============================================================================================================//

    private void OnGridItemClick(ExperientialItemGridItem gridItem)
    {
        // Checks for subscribers, because invoking a null event would throw.
        if (gridItemClickListeners != null)
        {
            gridItemClickListeners(gridItem);
        }
    }

    //============================================================================================================//
    //===============================================(           )================================================//
    //===============================================( UTILITIES )================================================//
    //===============================================(           )================================================//
    //============================================================================================================//

    public void Populate(Type itemType, FilterOption filterOptions = FilterOption.None, InteractableOption interactableOptions = InteractableOption.All)
    {
        // Stopping the old coroutine can leave grid items it already added, and PopulateAsync
        // clears those at its start.
        if (m_populateCoroutine != null) StopCoroutine(m_populateCoroutine);
        m_populateCoroutine = StartCoroutine(PopulateAsync(itemType, filterOptions, interactableOptions));
    }

    public void Populate(Type itemType, string filterId, InteractableOption interactableOptions = InteractableOption.All)
    {
        if (m_populateCoroutine != null) StopCoroutine(m_populateCoroutine);
        // The FilterOption.None passed here does not last, because readFilterOptionsLocally makes
        // PopulateAsync load the stored filter for filterId instead.
        m_populateCoroutine = StartCoroutine(PopulateAsync(itemType, FilterOption.None, interactableOptions, filterId, true));
    }

    /// <summary>
    /// Clears the grid and builds entries from the user's items of itemType. It then updates the
    /// title, empty message, count label and filter panel, and adds one grid item per entry,
    /// yielding frames along the way so large lists spread over several frames. Callers normally go
    /// through Populate so a previous fill is stopped first.
    /// </summary>
    public IEnumerator PopulateAsync(Type itemType, FilterOption filterOptions = FilterOption.None, InteractableOption interactableOptions = InteractableOption.All, string filterId = "", bool readFilterOptionsLocally = false)
    {
        if (readFilterOptionsLocally)
        {
            // Waits a frame before reading storage; the stored options then replace the
            // filterOptions argument.
            yield return new WaitForEndOfFrame();
            filterOptions = GetLocalFilter(filterId);
        }

        scrollLabel.gameObject.SetActive(false);

        m_filterId = filterId;
        m_itemType = itemType;
        m_filterOptions = filterOptions;
        m_interactableOptions = interactableOptions;

        // Any type other than the unit model uses the Item text keys, so the title key becomes,
        // for example, DialogTitle_LevelUpUnitList or DialogTitle_BrowseItemList. Actions outside
        // these four leave the title unchanged.
        string itemKey = m_itemType == typeof(Jallatro.Data.Models.UnitItemModel) ? "Unit" : "Item";
        if (gridItemClickAction == ExperientialItemGridItem.Action.RankUp)
        {
            SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogTitle_RankUp" + itemKey + "List"));
        }
        else if (gridItemClickAction == ExperientialItemGridItem.Action.LevelUp)
        {
            SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogTitle_LevelUp" + itemKey + "List"));
        }
        else if (gridItemClickAction == ExperientialItemGridItem.Action.SkillUp)
        {
            SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogTitle_SkillUp" + itemKey + "List"));
        }
        else if(gridItemClickAction == ExperientialItemGridItem.Action.Info)
        {
            SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogTitle_Browse" + itemKey + "List"));
        }

        // Old children are destroyed, and a frame is waited before new ones are added.
        if (itemsGrid != null && itemsGrid.transform.childCount > 0)
        {
            Jallatro.Utils.GameObjectUtil.DestroyChildren(itemsGrid.gameObject);
            yield return new WaitForEndOfFrame();
        }

        // A null type leaves the grid empty and the labels as they were.
        if (m_itemType == null)
        {
            yield break;
        }

        // Hidden until the counts are known; if no models come back, it stays hidden.
        limitsLabel.enabled = false;

        int gridItemCount = 0;
        int unfilteredItemCount = 0;
        // All items of the type before any filtering; this list feeds the count label and rank-up
        // matching.
        List<Jallatro.Data.Models.ItemModel> unfilteredModels = Jallatro.Utils.ItemUtil.FilterItemsOfType(MonoBehaviourSingleton<UserManager>.instance.items, m_itemType);
        if (unfilteredModels != null)
        {
            unfilteredItemCount = unfilteredModels.Count;
            // Sorts in place with the models' own comparison, which sets the grid order.
            unfilteredModels.Sort();
            List<ExperientialItemSelectEntry> filteredEntries = new List<ExperientialItemSelectEntry>();

            foreach (Jallatro.Data.Models.ItemModel currModel in unfilteredModels)
            {
                Jallatro.Data.Models.ExperientialItemModel itemModel = currModel as Jallatro.Data.Models.ExperientialItemModel;
                // Models that are not experiential are skipped; with no filter, every experiential
                // model is kept.
                if (itemModel != null && (filterOptions == FilterOption.None || IsExperientialItemFiltered(itemModel, filterOptions)))
                {
                    ExperientialItemSelectEntry entry = new ExperientialItemSelectEntry();
                    entry.model = itemModel;
                    // Receives the full unfiltered list so rank-up matching can use items the
                    // filter hides.
                    UpdateExperientialItemInteractibility(entry, unfilteredModels);
                    filteredEntries.Add(entry);
                }
            }

            string scrollMessage = string.Empty;
            // Only the SkillUp, LevelUp and RankUp actions have an empty-list message; for Info
            // the message stays empty and the label is hidden.
            if (filteredEntries.Count == 0)
            {
                if (gridItemClickAction == ExperientialItemGridItem.Action.SkillUp)
                {
                    scrollMessage = Jallatro.Helpers.LocalizationHelper.Instance.GetText("ExperientialItemSelectDialog_SkillUp" + itemKey + "Empty");
                }
                else if (gridItemClickAction == ExperientialItemGridItem.Action.LevelUp)
                {
                    scrollMessage = Jallatro.Helpers.LocalizationHelper.Instance.GetText("ExperientialItemSelectDialog_LevelUp" + itemKey + "Empty");
                }
                else if (gridItemClickAction == ExperientialItemGridItem.Action.RankUp)
                {
                    scrollMessage = Jallatro.Helpers.LocalizationHelper.Instance.GetText("ExperientialItemSelectDialog_RankUp" + itemKey + "Empty");
                }
            }

            if (!string.IsNullOrEmpty(scrollMessage))
            {
                scrollLabel.text = scrollMessage;
                scrollLabel.gameObject.SetActive(true);
            }
            else
            {
                scrollLabel.gameObject.SetActive(false);
            }

            int itemMax = Jallatro.Helpers.InventoryHelper.instance.GetItemMaxOfType(m_itemType);
            limitsLabel.enabled = true;
            // The counts ignore the filter: with 50 items owned and a maximum of 50 the label
            // reads 50/50 in red, and with 49 it reads 49/50 in the original colour.
            limitsLabel.text = unfilteredItemCount + "/" + itemMax;
            limitsLabel.color = unfilteredItemCount >= itemMax ? m_limitsLabelReachedColor : m_limitsLabelOriginalColor;
            limitsLabel.gameObject.SetActive(true);
            
            if (filterPanel && filterPanel.gameObject.activeInHierarchy)
            {
                // Without an explicit id, the panel is keyed by Unit or Item, which is the id
                // OnUnstack later reads back.
                if (string.IsNullOrEmpty(filterId))
                {
                    filterId = itemKey;
                }

                filterPanel.filterId = filterId;
                // Hands the panel the active options and the number of entries that matched.
                filterPanel.Refresh(filterOptions, filteredEntries.Count);
            }

            // Approximate the item load delay from how long the first grid item takes to populate
            float approximateItemDelay = 0.0f;

            if (itemsGrid && gridItemPrefab)
            {
                foreach (ExperientialItemSelectEntry currEntry in filteredEntries)
                {
                    GameObject itemGO = Jallatro.Utils.UIUtil.AddChild(itemsGrid.gameObject, gridItemPrefab, false);
                    Jallatro.Utils.GameObjectUtil.StripCloneFromGameObjectName(itemGO);
                    itemGO.name = itemGO.name + "_" + gridItemCount;

                    // Item n waits n times the first measured populate time. For example, a
                    // measured 0.002 seconds gives the item at index 10 a 0.02 second delay, and
                    // items added before any measurement get 0.
                    float loadDelay = gridItemCount * approximateItemDelay;
                    ExperientialItemGridItem itemBehaviour = Jallatro.Utils.GameObjectUtil.GetComponent<ExperientialItemGridItem>(itemGO);
                    if (itemBehaviour != null)
                    {
                        // Do the actual populating
                        DateTime timeItTookToPopulate = DateTime.UtcNow;
                        itemBehaviour.Populate(currEntry.model, loadDelay);
                        float secondsToLoad = (float)DateTime.UtcNow.Subtract(timeItTookToPopulate).TotalSeconds;
                        // Only the first positive measurement is kept, so later slow items do not
                        // change the spacing.
                        if(approximateItemDelay == 0.0f && secondsToLoad > 0.0f)
                            approximateItemDelay = secondsToLoad;

                        // Interactability and message come from the entry; add, remove and
                        // selected states are always off in this list.
                        itemBehaviour.interactable = currEntry.isInteractable;
                        itemBehaviour.ShowMessage(currEntry.messageText, currEntry.messageColor);
                        itemBehaviour.isAddable = false;
                        itemBehaviour.isRemoveable = false;
                        itemBehaviour.isSelected = false;
                        itemBehaviour.clickAction = gridItemClickAction;
                        // Every card reports clicks back here, and OnGridItemClick forwards them
                        // to gridItemClickListeners.
                        itemBehaviour.clickListeners += OnGridItemClick;
                    }
                    gridItemCount++;

                    // Pass a frame after every 4 or so items to space out the aggressiveness of the item loading
                    // Helps with performance when displaying a lot of items
                    if (gridItemCount % 4 == 0)
                    {
                        // The count has already been incremented, so the pause follows the 4th,
                        // 8th, 12th item and so on.
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns whether a model passes the selected flags. Each selected eligibility flag is a
    /// requirement, and failing one rejects the model at once. In the school, class and rarity
    /// groups, a model whose value belongs to an unselected option is rejected, and one that
    /// matches a selected option is accepted. The result is true only if at least one selected
    /// check matched. Example: RarityRare|RarityEpic keeps a rare item and rejects a common one.
    /// </summary>
    public static bool IsExperientialItemFiltered(Jallatro.Data.Models.ExperientialItemModel model, FilterOption options)
    {
        bool shouldBeShown = false;

        // Skill-up eligibility applies only to unit models, so any other model is rejected while
        // this flag is set.
        if(HasFilterOption(FilterOption.SkillUpEligible, options) && model is Jallatro.Data.Models.UnitItemModel && Jallatro.Utils.UnitItemUtil.HasAnyAbilityEligibleForLevelUp(model as Jallatro.Data.Models.UnitItemModel)) {
            shouldBeShown = true;
        } else if(HasFilterOption(FilterOption.SkillUpEligible, options)) {
            return false;
        }

        if(HasFilterOption(FilterOption.LevelFusionEligible, options) && Jallatro.Helpers.ExperientialItemHelper.instance.IsEligibleForLevelFusion(model)) {
            shouldBeShown = true;
        } else if(HasFilterOption(FilterOption.LevelFusionEligible, options)) {
            return false;
        }

        if(HasFilterOption(FilterOption.RankFusionEligible, options) && Jallatro.Helpers.ExperientialItemHelper.instance.IsEligibleForRankFusion(model)) {
            shouldBeShown = true;
        } else if(HasFilterOption(FilterOption.RankFusionEligible, options)) {
            return false;
        }

        // Schools are inclusive, so if we have multiple toggled, only one of them needs to be a match to be shown
        if(HasFilterOption(FilterOption.SchoolFire, options) || HasFilterOption(FilterOption.SchoolArcane, options) || HasFilterOption(FilterOption.SchoolDark, options) || HasFilterOption(FilterOption.SchoolIce, options) || HasFilterOption(FilterOption.SchoolLight, options)) {
            // Each school the item belongs to is tested in turn. An item in Fire and Arcane with
            // only Fire toggled is marked visible by the Fire check and then rejected by the
            // Arcane check.
            if(Jallatro.Utils.SchoolUtil.IsInSchool("Fire", model.name)) {
                if(HasFilterOption(FilterOption.SchoolFire, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.SchoolUtil.IsInSchool("Arcane", model.name)) {
                if(HasFilterOption(FilterOption.SchoolArcane, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.SchoolUtil.IsInSchool("Dark", model.name)) {
                if(HasFilterOption(FilterOption.SchoolDark, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.SchoolUtil.IsInSchool("Ice", model.name)) {
                if(HasFilterOption(FilterOption.SchoolIce, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.SchoolUtil.IsInSchool("Light", model.name)) {
                if(HasFilterOption(FilterOption.SchoolLight, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            // Items in none of the schools are rejected while any school filter is on.
            if(Jallatro.Utils.SchoolUtil.TotalSchools(model.name) == 0) {
                // Should technically be impossible, but we should ensure that items without a school don't sneak their way through here
                return false;
            }
        }

        // Class filters are inclusive, so if we have multiple toggled, only one of them needs to be a match to be shown
        if(HasFilterOption(FilterOption.ClassCaster, options) || HasFilterOption(FilterOption.ClassMelee, options) || HasFilterOption(FilterOption.ClassRanged, options) || HasFilterOption(FilterOption.ClassRing, options) || HasFilterOption(FilterOption.ClassAmulet, options)) {
            // A category outside these five leaves the result as the earlier groups set it, unlike
            // the school group, which rejects items with no school.
            if(Jallatro.Utils.ItemUtil.GetItemCategory(model) == "Caster") {
                if(HasFilterOption(FilterOption.ClassCaster, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemCategory(model) == "Ranged") {
                if(HasFilterOption(FilterOption.ClassRanged, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemCategory(model) == "Melee") {
                if(HasFilterOption(FilterOption.ClassMelee, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemCategory(model) == "Ring") {
                if(HasFilterOption(FilterOption.ClassRing, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemCategory(model) == "Amulet") {
                if(HasFilterOption(FilterOption.ClassAmulet, options))
                    shouldBeShown = true;
                else
                    return false;
            }
        }

        // Rarity filters are inclusive too, so if we have multiple toggled, only one of them needs to be a match to be shown
        if(HasFilterOption(FilterOption.RarityCommon, options) || HasFilterOption(FilterOption.RarityEpic, options) || HasFilterOption(FilterOption.RarityLegendary, options) || HasFilterOption(FilterOption.RarityMythic, options) || HasFilterOption(FilterOption.RarityRare, options) || HasFilterOption(FilterOption.RarityUncommon, options)) {
            // GetItemRarity is called again for each comparison, and at most one branch can match
            // a given rarity.
            if(Jallatro.Utils.ItemUtil.GetItemRarity(model.name) == ItemRarity.Common) {
                if(HasFilterOption(FilterOption.RarityCommon, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemRarity(model.name) == ItemRarity.Uncommon) {
                if(HasFilterOption(FilterOption.RarityUncommon, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemRarity(model.name) == ItemRarity.Rare) {
                if(HasFilterOption(FilterOption.RarityRare, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemRarity(model.name) == ItemRarity.Epic) {
                if(HasFilterOption(FilterOption.RarityEpic, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemRarity(model.name) == ItemRarity.Legendary) {
                if(HasFilterOption(FilterOption.RarityLegendary, options))
                    shouldBeShown = true;
                else
                    return false;
            }

            if(Jallatro.Utils.ItemUtil.GetItemRarity(model.name) == ItemRarity.Mythic) {
                if(HasFilterOption(FilterOption.RarityMythic, options))
                    shouldBeShown = true;
                else
                    return false;
            }
        }

        // False when nothing matched, for example when the options hold only class flags and the
        // item's category is none of the five.
        return shouldBeShown;
    }

    /// <summary>
    /// Sets the entry's interactability, message and yellow-dot flag from the options stored by
    /// PopulateAsync, which must have stored them first.
    /// </summary>
    private void UpdateExperientialItemInteractibility(ExperientialItemSelectEntry entry, List<Jallatro.Data.Models.ItemModel> unfilteredModels)
    {
        if (HasInteractableOption(InteractableOption.NotInSquad))
        {
            Jallatro.Data.Models.UnitItemModel asUnitModel = (entry.model as Jallatro.Data.Models.UnitItemModel);
            if (asUnitModel != null)
            {
                bool inParty = asUnitModel.isInSquad;
                if (inParty)
                {
                    entry.isInteractable = false;
                    entry.messageText = Jallatro.Helpers.LocalizationHelper.Instance.GetText("DialogLabel_InParty");
                }
            }
        }

        if (HasInteractableOption(InteractableOption.YellowDotRankUpMatch))
        {
            // The whole unfiltered list is searched, so matches hidden by the filter still count.
            bool hasMatch = Jallatro.Helpers.ExperientialItemHelper.instance.HasItemThatCanBeRankedAndHasMatch(entry.model, unfilteredModels);
            if (hasMatch)
            {
                entry.showYellowDot = true;
            }
        }
    }

    private bool HasFilterOption(FilterOption option)
    {
        return HasFilterOption(option, m_filterOptions);
    }

    private bool HasInteractableOption(InteractableOption option)
    {
        // True only when every bit of option is set; InteractableOption.All, being 0, always
        // passes.
        return (m_interactableOptions & option) == option;
    }

    public void Refresh()
    {
        // Rebuilds through the stored-filter path with the last filter id, so options saved since
        // the last fill are applied.
        Populate(m_itemType, m_filterId, m_interactableOptions);
    }

    public static FilterOption GetLocalFilter(string type)
    {
        // Stored as a float under ItemFilter plus the id and converted through int back to flags;
        // the flag value 0 is returned when nothing is stored.
        FilterOption localPref = (FilterOption)(int)LocalStorage.Get<float>("ItemFilter" + type, 0.0f);

        return localPref;
    }

    public static void SetLocalFilter(string type, FilterOption filterValue)
    {
        // Must use the same key and conversion as GetLocalFilter so that saved flags are found
        // again.
        LocalStorage.Set("ItemFilter" + type, (float)(int)filterValue, true);
    }

    public static bool HasFilterOption(FilterOption option, FilterOption options)
    {
        // True only if every bit of option is present in options, so a combined option needs all
        // of its bits.
        return (options & option) == option;
    }
}
