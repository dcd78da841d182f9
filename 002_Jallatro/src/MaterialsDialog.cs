/*
 * Builds a grid of the player's dust resources when the dialog awakes. The keys of the user's
 * resource metadata are sorted by dust rarity, highest first. Each key that ItemPromotionManager
 * reports as dust gets a copy of the template item, filled in with its current amount.
 */
using System.Collections.Generic;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

/* MaterialsDialog CLASS DESCRIPTION
// Shows the list of materials the player has earned through playing. Used to use these materials to upgrade their stamps with the blacksmith.
*/
//----------------------------------------------------------------------------------------------------------------
public class MaterialsDialog : BaseDialog
{
	/// <summary>
	/// Template that is cloned for each dust row.
	/// </summary>
	public MaterialGridItem dustResourceGridItem;
	public GridLayoutGroup dustGridLayoutGroup;

	//----------------------------------------------------------------------------------------------------------------
	//----------------------------------------------------------------------------------------------------------------
    private class ResourceComparer : IComparer<string>
    {
        //----------------------------------------------------------------------------------------------------------------
        //----------------------------------------------------------------------------------------------------------------
	    public int Compare(string resource1, string resource2)
	    {
			ItemRarity rarity1 = ItemPromotionManager.GetDustRarity(resource1);
			ItemRarity rarity2 = ItemPromotionManager.GetDustRarity(resource2);

			// Returning 1 when resource1 has the lower rarity places it later, so the list ends up
			// in descending rarity order. Equal rarities return 0 and, because List.Sort is
			// unstable, have no guaranteed order.
			if(rarity1 < rarity2)
			{
				return 1;
			}
			if(rarity1 > rarity2)
			{
				return -1;
			}

			return 0;
		}

	}

	//----------------------------------------------------------------------------------------------------------------
	protected override void Awake()
	{
		// The keys are copied into a list because a dictionary's key collection can't be sorted in
		// place.
		List<string> ascendingResource = new List<string>();
		foreach(string resource in UserManager.instance.metadata.resources.Keys)
		{
			ascendingResource.Add(resource);
		}

		ResourceComparer compare = new ResourceComparer();
		ascendingResource.Sort(compare);
		foreach (string resource in ascendingResource)
		{
			// Every key is sorted, but only dust resources get a row here.
			bool isDustResource = ItemPromotionManager.IsDustResource(resource);
			if(!isDustResource)
			{
				continue;
			}
				
			int amount = ResourceHelper.instance.GetAmount(resource);
			GameObject itemObject = UIUtil.AddChild(dustGridLayoutGroup.gameObject, dustResourceGridItem.gameObject);
			MaterialGridItem item = itemObject.GetComponent<MaterialGridItem>();
			if (item != null)
			{
				item.Populate(resource, amount);
			}
			
		}
	}
	
}
