/*
 * Runs the animated loot reveal. Populate sorts the loot, can merge resources, counts dust
 * objectives and checks that item assets exist, then shows either a missing-content panel or the
 * chest animation. When the chest finishes, PopulateGrid builds hidden grid items and
 * FlyInGridItems bounces a clone of each into place. Once all have landed, RevealNextLootItem
 * walks m_waitingLootModels and m_waitingGridItems in step and sends new items to a full-screen
 * showcase. Update shows transaction progress while waiting, speeds the reveal up on tap and
 * closes through Cleanup once everything is revealed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using System.Linq;
using Jallatro.Utils;

public class RevealFlowStartDialog : BaseDialog {

	/// <summary>
	/// Status text key used while no transactions are queued; Update looks it up with the
	/// "DialogLabel_" prefix.
	/// </summary>
	public string revealLocKey = "LootRevealGettingLoot";
	/// <summary>
	/// Length of each of the three hops a fly-in clone makes, so one item takes about 0.9 s to
	/// land.
	/// </summary>
	private const float FLY_IN_TIME = 0.3f;
	/// <summary>
	/// Gap between starting successive fly-ins; with five items the last one starts 0.4 s after the
	/// first.
	/// </summary>
	private const float TIME_BETWEEN_FLYUPS = 0.1f;
	private const float POST_FLY_IN_PAUSE = 0.50f;
	private const float END_REVEAL_FLOW_WAIT_TIME = 0.50f;
	public Text revealFlowStatus;
	public RevealFlowChestContainer chestContainer;
	public GameObject lootContainer;
	public GameObject lootRevealGrid;
	public GameObject lootRevealGridItemPrefab;
	public CanvasGroup background;
	public Image backgroundCoins;
	public RevealFlowNewItemContainer newItemContainer;
	public GameObject tapToContinueContainer;
	public Text continueText;
	public GameObject previewNotAvailableContainer;
	public bool combineResources = false;

	/// <summary>
	/// Loot in reveal order, filled by Populate and dequeued one per reveal in step with
	/// m_waitingGridItems.
	/// </summary>
	private Queue<LootModel> m_waitingLootModels = new Queue<LootModel>();
	private Queue<GameObject> m_flyInGridItems = new Queue<GameObject>();
	/// <summary>
	/// Grid items whose fly-in has finished, in landing order; FlyInGridItems waits until this
	/// queue is as long as m_waitingLootModels.
	/// </summary>
	private Queue<LootRevealGridItem> m_waitingGridItems = new Queue<LootRevealGridItem>();	

	private LootModel m_currentLootModel;
	private LootRevealGridItem m_currentGridItem;
	private bool m_allLootRevealed = false;
	private bool m_isCleanedUp = false;
	private bool m_triggerRatingsFlow = false;
	private string m_sourceType;
	private string m_sourceSubtype;
    private string m_transactionId;
	private string m_shopItemName;
	private bool m_waitForBattleResults = false;

	/// <summary>
	/// Speed factor restored after each new-item showcase; it becomes 2.5 once the player taps
	/// during an unlocked reveal.
	/// </summary>
	private float m_timeScale = 1f;
	/// <summary>
	/// Blocks the tap speed-up until the chest animation ends, and again during each new-item
	/// showcase.
	/// </summary>
	private bool m_timeScaleLocked = true;
	/// <summary>
	/// While true, Update rewrites the status text every frame from the transaction queue count.
	/// </summary>
	private bool m_waitingForLoot = true; // change to false when load complete

	#region Properties

	public string shopItemName
	{
		get { return m_shopItemName; }
		set { m_shopItemName = value; }
	}
	
	public bool waitForBattleResults
	{
		get { return m_waitForBattleResults; }
		set { m_waitForBattleResults = value; }
	}

	#endregion properties

	public override string GetDefaultTitleText()
	{
		return string.Empty;
	}

	#region Unity Methods
	
	protected override void Start() 
	{
		base.Start();
		revealFlowStatus.text = string.Empty;
		chestContainer.gameObject.SetActive(true);
		lootContainer.SetActive(false);
		newItemContainer.gameObject.SetActive(false);
		tapToContinueContainer.SetActive(false);
        continueText.text = UIUtil.GetContinueText();
        
        // The flag must be set before Start runs; otherwise loot arrives only through an outside
        // Populate call.
        if (waitForBattleResults)
        {
            StartCoroutine(WaitForBattleResults());
        }
	}

    IEnumerator WaitForBattleResults()
    {
        BattleManifest currentManifest = UserManager.instance.battleManifest;

        if (!currentManifest.isMock)
        {
            // Polls every 0.2 s while the applied list exists but is empty; a null list ends the
            // wait at once, and Populate then gets null.
            while (currentManifest.appliedLoots != null && currentManifest.appliedLoots.Count == 0)
            {
                yield return new WaitForSeconds(0.2f);
            }

            Populate(currentManifest.appliedLoots);
        }
        else
        {
            // Mock manifests skip the wait and reveal the collected loot directly.
            Populate(currentManifest.collectedLoots);
        }
    }

	private void OnDisable()
	{
		// Disabling without a tap still runs Cleanup, so the LOOT_REVEAL time scale and the tweens
		// are not left active.
		if (!m_isCleanedUp)
		{
			Cleanup();
		}
	}
	
	private void Update()
	{
		if (m_waitingForLoot)
		{
			// update reveal flow status text
			int transactionCount = TransactionManager.instance.GetTransactionQueueCount();
			string statusKey = string.Empty;
			Dictionary<string, string> parameters = null;
			// With 3 queued transactions the plural key gets the count "3"; with exactly 1 the
			// singular key is used.
			if (transactionCount == 0)
			{
				// show "getting ready to show loot"
				statusKey = revealLocKey;
			}
			else
			{
				// show "processing {transactionCount} boxes / boxes"
				parameters = new Dictionary<string,string>() { { "count", transactionCount.ToString() } };
				statusKey = transactionCount == 1 ? "LootRevealProcessTransactionSingular" : "LootRevealProcessTransactionPlural";
			}
			revealFlowStatus.text = LocalizationHelper.Instance.GetPrefixedText(statusKey, "DialogLabel_", parameters);
		}		

		if (Input.GetMouseButtonUp(0))
		{
			// Taps before the chest opens or during a new-item showcase are ignored; each later
			// tap registers the same 2.5 factor again.
			if (!m_timeScaleLocked && !m_isCleanedUp)
			{				
				// speed up reveal
				m_timeScale = 2.5f;
				TimeScaleManager.instance.AddGameTimeScale(TimeScaleID.LOOT_REVEAL, m_timeScale);
			}
			// Once EndRevealFlow has set m_allLootRevealed, any tap closes the dialog.
			if (!m_isCleanedUp && m_allLootRevealed)
			{								
				Cleanup();
			}
		}
	}
	#endregion Unity Methods

	#region Public Methods
	public void Cleanup()
	{
		// This guard keeps Back from running twice when both a tap and OnDisable reach Cleanup.
		if(m_isCleanedUp)
			return;

		// Cancels all active LeanTween tweens, not only this dialog's, including fly-in clones
		// still moving.
		LeanTween.cancelAll(false);
		TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.LOOT_REVEAL);
		// Set by Populate when a new, available item is Rare, Epic, Legendary or Mythic.
		if (m_triggerRatingsFlow)
		{
			RatingsManager.instance.RequestRatingFlow(GetType().ToString());
		}
		// tracking for shop pack items
		if(!string.IsNullOrEmpty(m_shopItemName))
		{
			// track this revealed pack startDialog has closed
			// special event for first reveal
			if(m_shopItemName == "pack_daily_free")
				KongregateAPI.GetAPI().Analytics.AddEvent("swrve.post_pack_daily_free_reveal", "");

			string eventName = "swrve.post_shop_item_pack_reveal";
			string parameters = "{\"shopItemName\":\"" + m_shopItemName + "\"}";
			KongregateAPI.GetAPI().Analytics.AddEvent(eventName, parameters);
		}

		// The flag is set before Back, so any OnDisable that Back causes finds the dialog already
		// cleaned up.
		m_isCleanedUp = true;
		Back();
	}

	// ref 4a2400bd - saving this data in case other places call Populate
	public void RegisterTracking(string sourceType, string sourceSubtype = "", string transactionId = "")
	{
		// TrackItem needs m_sourceType; without this call before an item is revealed, no analytics
		// event is sent.
		m_sourceType = sourceType;
		m_sourceSubtype = sourceSubtype;
        m_transactionId = transactionId;
	}
	
	public void Populate(List<LootModel> loot)
	{
		bool hasItems = false;
		bool allLoaded = true;

		if (loot != null)
		{
			// Aliases the caller's list, so the caller also sees the sort, the reversal and any
			// resource merge.
			List<LootModel> sortedLoot = loot;
			sortedLoot.Sort(); // sorts commonly uncommon rarely epic
			// Reversing the ascending sort puts the highest-sorting loot first.
			sortedLoot.Reverse();

			// consolidate resources for reveal
			if (combineResources)
			{
				Dictionary<string, ResourceLootModel> resources = new Dictionary<string, ResourceLootModel>();
				List<LootModel> otherLoot = new List<LootModel>();
				
				foreach (LootModel model in sortedLoot)
				{
					if (model is ResourceLootModel)
					{
						ResourceLootModel resourceModel = model as ResourceLootModel;

						if (resources.ContainsKey(resourceModel.resourceType))
						{
							// Amounts merge into the first model seen for that resource type,
							// which is changed in place; two models of 50 and 30 become one model
							// of 80.
							resources[resourceModel.resourceType].amount += resourceModel.amount;
						}
						else
						{
							resources[resourceModel.resourceType] = resourceModel;
						}
					}
					else
					{
						otherLoot.Add(model);
					}
				}
				
				// Resource totals go back into the list ahead of all non-resource loot.
				sortedLoot.Clear();
				
				foreach(LootModel model in resources.Values)
				{
					sortedLoot.Add(model);
				}
				
				foreach (LootModel otherModel in otherLoot)
				{
					sortedLoot.Add(otherModel);
				}
			}

			foreach (LootModel model in sortedLoot)
			{
				// Models are enqueued before the availability check, so every model up to and
				// including an unavailable one stays queued.
				m_waitingLootModels.Enqueue(model);

				bool isAvailable = true;
				// is item available - check for units/equipment
				ItemLootModel itemModel = model as ItemLootModel;
				if(model is ItemLootModel)
				{
					isAvailable = UltraAssetManager.instance.ExperientialItemAvailableOnClient(itemModel.item as ExperientialItemModel);
				}
				else if(model is ResourceLootModel)
				{
					ResourceLootModel resourceModel = model as ResourceLootModel;
					if (resourceModel != null && ItemPromotionManager.IsDustResource(resourceModel.resourceType) == true)
					{
						// Dust objectives count each resource model once, using the merged amount
						// when combineResources is on.
						ObjectiveHelper.instance.IncrementTriggerObjectives("EarnedDust", resourceModel.amount);
						var schoolName = ItemPromotionManager.GetDustSchool(resourceModel.resourceType);
						if (string.IsNullOrEmpty(schoolName) == false)
						{
							schoolName = "Earned" + schoolName + "Dust";
							ObjectiveHelper.instance.IncrementTriggerObjectives(schoolName, resourceModel.amount);
						}
					}
				}

				// Only new items are preloaded and set hasItems, which is passed to the chest
				// animation.
				if (isAvailable && itemModel != null && itemModel.item != null && itemModel.wasNew)
				{
					ItemUtil.PreLoadItem(itemModel.item);
					hasItems = true;
					ItemRarity rarity = ItemUtil.GetItemRarity(itemModel.item.name);
					if (rarity == ItemRarity.Rare || rarity == ItemRarity.Epic || rarity == ItemRarity.Legendary || rarity == ItemRarity.Mythic)
					{
						m_triggerRatingsFlow = true;
					}
				}
				else if (!isAvailable)
				{
					allLoaded = false;
					// Stops at the first missing item, so later loot gets no objective counting or
					// preload.
					break;
				}
			}
		}

		// Null loot also reaches this branch with nothing queued, so the chest plays and the flow
		// goes straight on to EndRevealFlow.
		if (allLoaded)
		{
			m_waitingForLoot = false;
			revealFlowStatus.text = string.Empty;
			chestContainer.PlayChestAnimation(hasItems, OnChestAnimationComplete);
		}
		else
		{
			if (loot != null)
			{
				List<LootModel> sortedLoot = loot;
				sortedLoot.Sort(); // sorts commonly uncommon rarely epic
				sortedLoot.Reverse();
				// Shows the missing-content panel in place of the chest, and no reveal flow
				// starts.
				NotifyContentNotAllContentAvailable(sortedLoot);
			}
			else
			{
				Cleanup();
			}
		}
	}

	private void NotifyContentNotAllContentAvailable(List<LootModel> sortedLoot)
	{
		previewNotAvailableContainer.SetActive(true);
		chestContainer.gameObject.SetActive(false);
		revealFlowStatus.gameObject.SetActive(false);
		tapToContinueContainer.SetActive(false);
		ContentMissingPanel contentMissingPanel = previewNotAvailableContainer.GetComponent<ContentMissingPanel>();
		contentMissingPanel.populate(sortedLoot);
	}
	
	
	
	#endregion Populate
	
	
	private void OnChestAnimationComplete()
	{	
		// Unlocks the tap speed-up now that the chest has opened.
		m_timeScaleLocked = false;
		PopulateGrid();
	}
	#region PopulateGrid
	private void PopulateGrid()
	{
		// Clears old grid children; each queued model gets a hidden grid item that shows only
		// after its clone lands.
		GameObjectUtil.DestroyChildren(lootRevealGrid);
		
		foreach(var model in m_waitingLootModels)
		{
			GameObject newGridItem = UIUtil.AddChild(lootRevealGrid, lootRevealGridItemPrefab, false);
			LootRevealGridItem component = GameObjectUtil.GetComponent<LootRevealGridItem>(newGridItem, false);
			if (component != null)
			{
				component.Populate(model);
				component.HideElements();
			}
			m_flyInGridItems.Enqueue(newGridItem);
		}			
		StartCoroutine(FlyInGridItems());
	}

	public IEnumerator FlyInGridItems()
	{
		yield return new WaitForEndOfFrame();	
		lootContainer.SetActive(true);
		while(m_flyInGridItems.Count > 0)
		{
			GameObject gridItemGO = m_flyInGridItems.Dequeue();
			StartCoroutine(TweenGridItem(gridItemGO));
			yield return new WaitForSeconds(TIME_BETWEEN_FLYUPS);
		}
		// RevealNextLootItem pairs the two queues one to one, so this waits until every fly-in has
		// landed.
		while(m_waitingGridItems.Count != m_waitingLootModels.Count)
		{
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(POST_FLY_IN_PAUSE);
		RevealNextLootItem();
	}

	private IEnumerator TweenGridItem(GameObject gridItemGO)
	{		
		yield return new WaitForEndOfFrame();
		// A visible clone flies in from the chest effect's height while the real grid item stays
		// hidden in its layout slot.
		GameObject clone = Instantiate(gridItemGO, Vector3.zero, gridItemGO.transform.rotation) as GameObject;
		LootRevealGridItem itemBehaviour = clone.GetComponent<LootRevealGridItem>();
		itemBehaviour.isClone = true;
		itemBehaviour.ShowElements();
		RectTransform rect = (RectTransform)gridItemGO.transform;
		RectTransform cloneRect = (RectTransform)clone.transform;
		cloneRect.SetParent(lootContainer.transform, true);
		cloneRect.localScale = rect.localScale;
		cloneRect.localPosition = new Vector3(rect.localPosition.x, chestContainer.openChestEffect.transform.localPosition.y, 0f);	
		// Targets add the grid's own y offset because the clone is parented to lootContainer, not
		// to the grid; a slot at y -100 in a grid at 200 bounces to 140, then 60, and rests at
		// 100.
		float offsetY = lootRevealGrid.transform.localPosition.y;
		Vector2 moveAbove = new Vector2(rect.localPosition.x, rect.localPosition.y + offsetY + 40f);
		Vector2 moveBelow = new Vector2(rect.localPosition.x, rect.localPosition.y + offsetY - 40f);
		Vector2 moveTo = new Vector2(rect.localPosition.x, rect.localPosition.y + offsetY);
		List<Vector2> positions = new List<Vector2>{moveAbove, moveBelow, moveTo};
		foreach(Vector2 position in positions)
		{
			LeanTween.moveLocal(clone, position, FLY_IN_TIME).setEase(LeanTweenType.easeOutQuad);
			yield return new WaitForSeconds(FLY_IN_TIME);
		}
		Destroy(clone);
		itemBehaviour = gridItemGO.GetComponent<LootRevealGridItem>();
		itemBehaviour.ShowElements();
		// Enqueued on landing, so the order of this queue follows landing order.
		m_waitingGridItems.Enqueue(itemBehaviour);
	}
	#endregion PopulateGrid

	#region RevealLoot

	private void RevealNextLootItem()
	{
		if(m_waitingGridItems.Count > 0)
		{
			m_currentGridItem = m_waitingGridItems.Dequeue();
			// Each reveal dequeues one grid item and one model together, which keeps them paired
			// by position.
			m_currentLootModel = m_waitingLootModels.Dequeue();
			// track
			bool wasnew = false;
			ItemLootModel itemModel = m_currentLootModel as ItemLootModel;
			if ((itemModel != null) && (itemModel.item != null))
			{
				TrackItem(itemModel.item);
				wasnew = itemModel.wasNew;
			}
			
			// Only new items get the full-screen showcase; everything else uses the grid item's
			// own reveal.
			if(wasnew)
			{
				StartCoroutine(RevealNewLootItem());
			}
			else
			{
				StartCoroutine(RevealExistingLootItem());
			}
		}
		else
		{
			// An empty queue ends the flow; with no loot at all this is also the first step.
			StartCoroutine(EndRevealFlow());
		}
	}

	private IEnumerator RevealExistingLootItem()
	{
		yield return StartCoroutine(m_currentGridItem.Reveal());
		RevealNextLootItem();
	}
	
	private IEnumerator RevealNewLootItem()
	{
		// The speed-up is dropped and locked so the showcase runs at normal speed.
		TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.LOOT_REVEAL);
		m_timeScaleLocked = true;
		yield return new WaitForEndOfFrame();		
		yield return StartCoroutine(m_currentGridItem.RevealUniqueStart());		
		
		ItemLootModel itemLoot = m_currentLootModel as ItemLootModel;
		if (itemLoot != null)
		{
			chestContainer.gameObject.SetActive(false);
			lootContainer.SetActive(false);
			
			newItemContainer.gameObject.SetActive(true);
			newItemContainer.RevealNewItem(itemLoot, RevealNewItemComplete);
		}
		else
		{
			RevealNewItemComplete();
		}
	}
	
	private void RevealNewItemComplete()
	{
		chestContainer.gameObject.SetActive(true);
		lootContainer.SetActive(true);			
		newItemContainer.gameObject.SetActive(false);
		
		// Restores the factor from before the showcase: 1 if the player never tapped, 2.5 if they
		// did.
		TimeScaleManager.instance.AddGameTimeScale(TimeScaleID.LOOT_REVEAL, m_timeScale);
		m_timeScaleLocked = false;
		
		m_currentGridItem.RevealUniqueFinish();
		
		RevealNextLootItem();
	}
	
	private IEnumerator EndRevealFlow()
	{	
		yield return new WaitForSeconds(END_REVEAL_FLOW_WAIT_TIME);		
		tapToContinueContainer.SetActive(true);		
		// Lets the next tap in Update call Cleanup.
		m_allLootRevealed = true;
	}
	#endregion RevealLoot

    /// <summary>
    /// common tracking point for experiential items revealed
    /// include here any reveal type flow so as to track item reveals
    /// </summary>
    /// <param name="model"></param>
    private void TrackItem(ItemModel model)
    {
        // Logs and skips null items, non-experiential items, and reveals with no registered source
        // type.
        if (model == null)
        {
            Debug.LogWarning("RevealFlowStartDialog.TrackItem: model is null.");
            return;
        }

        ExperientialItemModel itemModel = model as ExperientialItemModel;
        if (itemModel == null)
        {
            Debug.LogWarning("RevealFlowStartDialog.TrackItem: model is not an experiential item model.");
            return;
        }

		if (string.IsNullOrEmpty(m_sourceType))
        {
            Debug.LogWarning("RevealFlowStartDialog.TrackItem: no taxonomy defined for item revealed " + itemModel.name);
            return;
        }

		// Items that are neither units nor equipment are reported as "unknown"; each event counts
		// one item.
		string type = "unknown";
		if (itemModel is UnitItemModel)
		{
			type = "unit";
		}
		else if(itemModel is EquipmentItemModel)
		{
			type = "equipment";
		}

		ItemRarity rarity = ItemUtil.GetItemRarity(itemModel.name);
		AnalyticsHelper.TrackResourcesEvent(
			m_sourceType, 
			m_sourceSubtype, 
			type, 
			itemModel.name,
			rarity.ToString(),
			itemModel.rank,
			itemModel.level,
			1,
			ItemUtil.GetItemSchools(itemModel.name),
			itemModel.promotion,
            m_transactionId);
	}

	public void RefreshDialogOnBack(bool refresh)
	{
		m_refreshDialogOnBack = refresh;
	}
}
