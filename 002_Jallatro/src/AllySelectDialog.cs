/*
 * Modal dialog offering mercenaries to hire. Populate either renders a given dictionary or
 * triggers a cache refresh, and while the spinner is visible Update polls the cache and renders
 * once it has loaded. Selecting a card may first ask for premium-currency confirmation, then runs
 * PurchaseHelper.Purchase, then the caller's callback. After the first successful purchase,
 * further selections are ignored. Refreshing the list costs gold that doubles with each refresh.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using Jallatro.Utils;

public class AllySelectDialog : BaseDialog {
	public Button Refresh;
	public GameObject ItemsGrid;
	public GameObject Spinner;
	public Text refreshCost;
	public GameObject allyGridItemPrefab;

	private MercenarySelectCallback m_callback;
	private int m_refreshCount;
	private int m_refreshCost = 100;
	private bool m_mercHasBeenSelected;
	private bool m_resetValues = true;

	/// <summary>
	/// Back and close both ask for confirmation, and modal is cleared and the base handler runs
	/// only if the user accepts.
	/// </summary>
	public override void OnBackButtonClick() {
		DialogHelper.DisplayConfirm("Cancel Battle", "Are you sure you want to cancel the battle, you will lose the energy you already spent?", () => {
			modal = false;
			base.OnBackButtonClick();
		}, null, null, null, "Accept", "Cancel");
	}
	
	public override void OnCloseButtonClick() {
		DialogHelper.DisplayConfirm("Cancel Battle", "Are you sure you want to cancel the battle, you will lose the energy you already spent?", () => {
			modal = false;
			base.OnCloseButtonClick();
		}, null, null, null, "Accept", "Cancel");
	}
	
	/// <summary>
	/// Passing null mercenaries fetches them through PVEMercenariesCache instead.
	/// </summary>
	public void Populate(Dictionary<string, System.Object> mercenaries, MercenarySelectCallback callback) {
		m_modal = true;
		m_callback = callback;

	
		if (mercenaries != null){
			RenderList(mercenaries);
		}
		else{
			GetMercenaries();		
		}
	}
	
	public void RenderList(Dictionary<string, System.Object> mercenaries){
		Spinner.SetActive(false);
		foreach(KeyValuePair<string, System.Object> item in mercenaries){
			Dictionary<string, System.Object> itemPropsValue = item.Value as Dictionary<string, System.Object>;
			
			// While resetting, every non-null entry overwrites the base cost, so the last entry's
			// RefreshCost wins, and an entry without that key throws.
			if(m_resetValues && itemPropsValue != null){
				m_refreshCost = System.Convert.ToInt32(itemPropsValue["RefreshCost"].ToString());
			}
			
			if(item.Value != null){
				GameObject go = Jallatro.Utils.UIUtil.AddChild(ItemsGrid, allyGridItemPrefab, false);
				AllyGridItem data = go.GetComponent<AllyGridItem>();
				data.Initialize(item.Key, item.Value, OnMercenarySelected);
			}
			
			
		}
		
		// Doubles the base once per refresh, e.g. base 100 after two refreshes gives 100 * 2^2 =
		// 400.
		m_refreshCost = (System.Convert.ToInt32(System.Math.Pow(2, m_refreshCount)) * m_refreshCost);
		
		// Cleared so the base cost is read only on the first render after a fetch.
		m_resetValues = false;
		
		refreshCost.text = Jallatro.Utils.StringUtil.AddCommasAtThousands(m_refreshCost);
		
	}
	
	public void GetMercenaries(){
		m_resetValues = true;
		Spinner.SetActive(true);
		// Destroy old game objects
		if (ItemsGrid != null) {
			Jallatro.Utils.GameObjectUtil.DestroyChildren(ItemsGrid);
		}	
		
		PVEMercenariesCache.instance.Refresh();
	}
	
	/// <summary>
	/// An active spinner marks a pending fetch, and RenderList hides it, so each loaded list is
	/// rendered once.
	/// </summary>
	void Update(){
		if(Spinner.activeInHierarchy){
			if(PVEMercenariesCache.instance.hasLoaded){
				RenderList(PVEMercenariesCache.instance.mercenaries);
			}
		}
	}

	public void OnMercenarySelected(AllyItem[] items, Dictionary<string, int> cost){
		
		// Blocks a second hire once a purchase has succeeded.
		if(m_mercHasBeenSelected) return;
		bool hasPremiumCurrency = false;
		// Any cost entry keyed by the premium resource triggers the confirmation.
		foreach ( KeyValuePair<string, int> resource in cost){
		   if(resource.Key == ResourceType.PREMIUM){
			   hasPremiumCurrency = true;
		   }
		}

		
		if(hasPremiumCurrency){
			DialogHelper.DisplayConfirm("Premium Currency?", "This item requires premium currency, would you like to proceed?", () => {
				FinalizePurchase(items, cost);
			}, null,null,null, "Accept", "Cancel");
		}
		else{
			FinalizePurchase(items, cost);
		}
		
		

	}
	

	
	/// <summary>
	/// The selected flag is set only inside the purchase success callback, after the caller has
	/// been notified.
	/// </summary>
	public void FinalizePurchase(AllyItem[] items, Dictionary<string, int> cost){
		PurchaseHelper.Purchase(cost, () => {
			if (m_callback != null) {
				m_callback(items, cost);
			}
			m_mercHasBeenSelected = true;
		});
	}

	public void SkipWithoutPurchasing() {
		// Nulls signal a skip, and m_callback must already be set by Populate.
		m_callback(null, null);
	}
	
	/// <summary>
	/// The charge is the cost currently shown, and incrementing the count first makes the next
	/// render display the doubled price.
	/// </summary>
	public void RefreshList(){
		m_refreshCount++;
		
		Dictionary<string, int> cost = new Dictionary<string, int> {
			{ResourceType.GOLD, m_refreshCost}
		};
				
		PurchaseHelper.Purchase(cost, () => {
			if (m_callback != null) {
				// Re-fetches the list only when a callback was supplied.
				GetMercenaries();
				 // We want to reset the mercenaries list
			}
		});
	}
	
	
	
}
