/*
 * Item with rank, level, promotion, xp and a premium flag, plus a multi-key sort order for lists
 * of such items. CompareTo looks up each item's config by name and moves to the next key only
 * while every earlier key is tied.
 */
using System;
using System.ComponentModel;

using Jallatro.Data.Config;
using Jallatro.Utils;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class ExperientialItemModel : ItemModel
	{
		[DefaultValue(1)] public int rank = 1;
		[DefaultValue(1)] public int level = 1;
		[DefaultValue(0)] public int promotion;
		[DefaultValue(0)] public int xp;
		[DefaultValue(false)] public bool isPremium;

		public ExperientialItemModel() : base()
		{
		}

		public override ItemType type
		{
			get { return ItemType.ExperientialItem; }
		}

		/// <summary>
		/// Order: max rank descending; Mythic rarity first; item type; weapon type for weapon and
		/// unit items; first school; the base comparison; then rank, level and xp descending.
		/// Objects that are not experential items compare as equal.
		/// </summary>
		public override int CompareTo(object obj)
		{
			int compare = 0;

			if(obj is ExperientialItemModel) {
				ExperientialItemModel item = obj as ExperientialItemModel;
				ItemConfig modelConfig = ItemUtil.GetItemConfig(name);
				ItemConfig itemConfig = ItemUtil.GetItemConfig(item.name);
				compare = -ExperientialItemUtil.GetMaxRank(this).CompareTo(ExperientialItemUtil.GetMaxRank(item)); // rank descending
				if(compare == 0) {
					// Mythic beats any other rarity. Two Mythics, or two non-Mythics, fall through
					// to the type comparison.
					if(modelConfig.Rarity == ItemRarity.Mythic && itemConfig.Rarity != ItemRarity.Mythic) {
						compare = -1;
					} else if(modelConfig.Rarity != ItemRarity.Mythic && itemConfig.Rarity == ItemRarity.Mythic) {
						compare = 1;
					} else {
						// The result is negated, so a higher ItemType value sorts first.
						compare = -type.CompareTo(item.type); // item type ascending
					}
				}
				if(compare == 0) {
					// if weapon or unit item, sort by weapon type
					if(type == ItemType.WeaponItem || type == ItemType.UnitItem) {
						// A missing config counts as Melee for this comparison.
						WeaponType modelWpnType = WeaponType.Melee;
						if(modelConfig != null) {
							modelWpnType = modelConfig.WeaponType;
						}

						WeaponType itemWpnType = WeaponType.Melee;
						if(itemConfig != null) {
							itemWpnType = itemConfig.WeaponType;
						}

						compare = -modelWpnType.CompareTo(itemWpnType); // weapon type descending
					}
				}
				if(compare == 0) {
					// An item with no schools array sorts after one that has it. When both arrays
					// are non-empty, their first schools decide; if either array is empty, compare
					// stays 0.
					if(modelConfig.Schools == null && itemConfig.Schools != null) {
						compare = 1;
					}
					if(modelConfig.Schools != null && itemConfig.Schools == null) {
						compare = -1;
					}
					if(modelConfig.Schools != null && itemConfig.Schools != null && modelConfig.Schools.Length > 0 && itemConfig.Schools.Length > 0) {
						compare = modelConfig.Schools[0].CompareTo(itemConfig.Schools[0]); // school ascending
					}
				}
				if(compare == 0) {
					compare = base.CompareTo(obj); // name ascending, id ascending
				}
				if(compare == 0) {
					compare = -rank.CompareTo(item.rank); // rank descending
				}
				if(compare == 0) {
					compare = -level.CompareTo(item.level); // level descending
				}
				if(compare == 0) {
					compare = -xp.CompareTo(item.xp); // xp descending
				}
			}

			return compare;
		}
	}
}
