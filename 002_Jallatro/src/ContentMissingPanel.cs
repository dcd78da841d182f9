/*
 * Shown by the reveal flow when some of the loot needs content that is not on the device yet: it
 * lists the loot items whose content is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class ContentMissingPanel : MonoBehaviour
{
	public GameObject lootLayout;
	public GameObject lootItemPrefab;

	public void populate(List<LootModel> loots)
	{
		GameObjectUtil.DestroyChildren(lootLayout);

		foreach (LootModel loot in loots)
		{
			ItemLootModel itemLoot = loot as ItemLootModel;

			if (itemLoot != null && !UltraAssetManager.instance.ExperientialItemAvailableOnClient(itemLoot.item as ExperientialItemModel))
			{
				LootRevealGridItem gridItem = GameObjectUtil.GetComponent<LootRevealGridItem>(UIUtil.AddChild(lootLayout, lootItemPrefab));
				if (gridItem != null)
				{
					gridItem.Populate(loot);
				}
			}
		}
	}
}
