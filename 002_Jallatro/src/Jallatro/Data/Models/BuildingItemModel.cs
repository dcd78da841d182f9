/*
 * Grid item for a building, adding harvest timing, crafting, gate and defender data. Pack extends
 * the grid item's packed dictionary with the defender id list, written as an array. The type
 * property is kept out of JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class BuildingItemModel : GridItemModel
	{
		[DefaultValue(0)] public int startTime;
		[DefaultValue(0)] public int lastHarvestedTime;
		[DefaultValue(0)] public int harvestRemainder;
		[DefaultValue(false)] public bool hasGate;
		public string craftingRecipe;
		public int craftingStartTime;
		public List<string> defenderObjectIds = new List<string>();

		public BuildingItemModel() : base() { }

		[Newtonsoft.Json.JsonIgnore]
		public override ItemType type
		{
			get { return ItemType.BuildingItem; }
		}

		public override Dictionary<string, object> Pack() {
			Dictionary<string, object> props = base.Pack();
			props["defenderObjectIds"] = defenderObjectIds.ToArray();
			return props;
		}
	}
}
