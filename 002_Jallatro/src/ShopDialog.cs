/*
 * Shop dialog that lists the items of the active category. The category buttons set
 * m_activeCategory and call Refresh, which updates the guild message and the promo pack slot and
 * restarts the grid-building coroutine. The grid is built in time slices, and Buildings get two
 * passes so that purchaseable ones come first. The dialog registers itself with ShopHelper in
 * Awake and clears that registration in Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Utils;

using Jallatro.Data.Config;

public class ShopDialog : BaseDialog
{
	public GameObject messagePanel;
	public ShopGridItem promoPackItem;	
    public GameObject itemsGrid;
    public GameObject itemPrefab;

    private string m_activeCategory;
    private Coroutine m_updateGridRoutine;

    protected override void Awake()
    {
        base.Awake();
        ShopHelper.instance.activeShopDialog = this;
    }

	public override void Close()
	{
		ShopHelper.instance.activeShopDialog = null;
		base.Close ();
	}

    /// <summary>
    /// Rebuilds only when the caller asks for a refresh on returning to this dialog.
    /// </summary>
    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Refresh();
        }
    }

    #region Controls

    public void PopulateBuildings()
    {
        m_activeCategory = "Buildings";
        Refresh();
    }

    public void PopulateUnits()
    {
        m_activeCategory = "Units";
        Refresh();
    }

    public void PopulateEquipment()
    {
        m_activeCategory = "Equipment";
        Refresh();
    }

    public void PopulateResources()
    {
        m_activeCategory = "Resources";
        Refresh();
    }

    public void Refresh()
    {
        UpdateMessage();
		UpdatePromoPack();

        // Stops any build still in progress, so two coroutines never add children to the grid at
        // the same time.
        if (m_updateGridRoutine != null)
        {
            StopCoroutine(m_updateGridRoutine);
        }
        m_updateGridRoutine = StartCoroutine(UpdateGrid());
    }

	private void UpdateMessage()
	{
		// show "the premium store has moved to the guild hall" if in guild but not in guild hall
		if (GuildHelper.instance.IsGuildMember() && m_activeCategory == "Resources")
        {
			messagePanel.SetActive(true);
        }
        else
        {
			messagePanel.SetActive(false);
		}
	}

	private void UpdatePromoPack()
	{
		// The promo pack always comes from the Resources category, whatever category is active.
		List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.GetShopItemConfigsByCategory("Resources");
		if(shopItemConfigs != null)
		{
			ShopItemConfig config = null;
			// iterate and choose the first item thats not one of the standard premium packs
			List<string> promoNames = new List<string>();
			promoNames.Add("iap_premium_9999");
			promoNames.Add("iap_premium_4999");
			promoNames.Add("iap_premium_1999");
			promoNames.Add("iap_premium_999");
			promoNames.Add("iap_premium_499"); // smallest pack we want displayed bottom

            // Takes the first Resources config that is not a standard pack; if all are standard it
            // falls back to iap_premium_4999, and it hides the slot if neither is found.
            foreach (ShopItemConfig iapConfig in shopItemConfigs)
			{
				if(promoNames.Contains(iapConfig.name))
					continue;

				config = iapConfig;
				break;
			}

			if(config == null)
			{
				string defaultPromo = "iap_premium_4999";
				foreach (ShopItemConfig iapConfig in shopItemConfigs)
				{
					if(iapConfig.name == defaultPromo)
					{
						config = iapConfig;
						break;
					}
				}
			}
			if(config == null && promoPackItem)
			{
				promoPackItem.gameObject.SetActive (false);
				return;
			}
			if(promoPackItem)
			{
				promoPackItem.gameObject.SetActive (true);
				promoPackItem.Populate(config);
			}
		}
	}

    private IEnumerator UpdateGrid()
	{
		// Missing grid or prefab references skip the build without any message.
		if (itemsGrid == null || itemPrefab == null)
        {
			yield break;
		}

		GameObjectUtil.DestroyChildren(itemsGrid);

        List<ShopItemConfig> shopItemConfigs = ShopHelper.instance.GetShopItemConfigsByCategory(m_activeCategory);

        if (shopItemConfigs != null)
        { 
            IEnumerator items = CreateShopItems(shopItemConfigs, true);
            while (items.MoveNext()) yield return items.Current;

			// Buildings get a second pass for non-purchaseable items, so these are listed after
			// the purchaseable ones.
			if (m_activeCategory == "Buildings")
            {
                items = CreateShopItems(shopItemConfigs, false);
                while (items.MoveNext()) yield return items.Current;
            }
		}
	}

    private IEnumerator CreateShopItems(List<ShopItemConfig> shopItemConfigs, bool ifBuildableThenOnlyIfPurchaseable)
    {
		// Waits for the end of a frame whenever more than 45 ms have passed since the last wait,
		// which spreads a large list over several frames.
		DateTime timeForNextYield = DateTime.UtcNow.AddMilliseconds(45);
		foreach (ShopItemConfig shopItemConfig in shopItemConfigs)
        {
			if(DateTime.UtcNow > timeForNextYield)
			{
				timeForNextYield = DateTime.UtcNow.AddMilliseconds(45);
				yield return new WaitForEndOfFrame();
			}
			// If building then ignore any that have reached the max limit
			if (shopItemConfig.category == "Buildings")
            {
				string itemName = null;
				if (shopItemConfig.actionParams.ContainsKey("itemName"))
                {
					itemName = shopItemConfig.actionParams["itemName"] as string;
				}

				if (itemName != null)
                {
					// Buildings at their max limit are left out of both passes.
					if (BuildingLimitHelper.instance.HasReachedMaxLimit(itemName))
                    {
						continue;
					}

					bool isPurchaseable = !BuildingLimitHelper.instance.HasReachedCurrentLimit(itemName);
					// The first pass keeps only buildings under their current limit, and the
					// second keeps only those that have reached it.
					if (ifBuildableThenOnlyIfPurchaseable && !isPurchaseable ||
						!ifBuildableThenOnlyIfPurchaseable && isPurchaseable)
                    { 
						continue;
					}
				}
			}
				
			GameObject itemGO = UIUtil.AddChild(itemsGrid.gameObject, itemPrefab, false);
			itemGO.name = "ShopGridItem_" + shopItemConfig.name;
			ShopGridItem itemBehaviour = GameObjectUtil.GetComponent<ShopGridItem>(itemGO, false);
            if (itemBehaviour != null)
            {
                itemBehaviour.Populate(shopItemConfig);
            }
		}
    }

    #endregion controls
}
