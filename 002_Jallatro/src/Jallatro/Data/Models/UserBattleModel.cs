/*
 * Builds a battle record from a Parse object. User infos come through a JSON round trip, and items
 * through ItemUtil into two id-indexed ItemModelLists. Wave id lists are resolved against those
 * lists, and loot comes through LootUtil. Any field whose key is absent stays null or an empty
 * list.
 */
using Parse;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jallatro.Utils;
using Jallatro.Helpers;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserBattleModel
	{
		public string objectId;
		public UserInfoModel attackerInfo;
		public UserInfoModel defenderInfo;
		public ItemModelList attackerItems = new ItemModelList();
		public ItemModelList defenderItems = new ItemModelList();	
		/// <summary>
		/// Stays null when the waves key or the matching items key is missing.
		/// </summary>
		public List<List<UnitItemModel>> attackerWaves;
		public List<List<UnitItemModel>> defenderWaves;
		public List<LootModel> lootItems;
		
		public UserBattleModel(ParseObject battleParseObject)
		{
			objectId = battleParseObject.ObjectId;
			
			if (battleParseObject.ContainsKey("attackerInfo"))
			{
				Dictionary<string, object> attackerInfoObject = battleParseObject.Get<Dictionary<string, object>>("attackerInfo");
				// Serializing the Parse dictionary and reading it back maps its keys onto the
				// UserInfoModel fields by name.
				this.attackerInfo = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(attackerInfoObject), typeof(UserInfoModel)) as UserInfoModel;
			}
			
			if (battleParseObject.ContainsKey("defenderInfo"))
			{
				Dictionary<string, object> defenderInfoObject = battleParseObject.Get<Dictionary<string, object>>("defenderInfo");
				this.defenderInfo = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(defenderInfoObject), typeof(UserInfoModel)) as UserInfoModel;
			}

			if (battleParseObject.ContainsKey("attackerItems"))
			{
				// Each item is passed to Add, so null items and repeated objectIds are skipped,
				// with a warning for the repeats.
				List<ItemModel> list = ItemUtil.ConvertItems(battleParseObject.Get<IList<Dictionary<string, object>>>("attackerItems"));
				foreach (ItemModel itemModel in list)
				{
					this.attackerItems.Add(itemModel);
				}

				// This needs to occur after all items are loaded
				if (battleParseObject.ContainsKey("attackerWaves"))
				{
					// The JSON round trip turns the Parse nested lists into concrete lists of id
					// strings.
					List<List<string>> waveOfObjectIds = JsonConvert.DeserializeObject<List<List<string>>>(JsonConvert.SerializeObject(battleParseObject.Get<IList<IList<string>>>("attackerWaves")));
					attackerWaves = ArenaHelper.instance.MapWaves(waveOfObjectIds, attackerItems, false);
				}
			}

			if (battleParseObject.ContainsKey("defenderItems"))
			{
				List<ItemModel> list = ItemUtil.ConvertItems(battleParseObject.Get<IList<Dictionary<string, object>>>("defenderItems"));
				foreach (ItemModel itemModel in list)
				{
					this.defenderItems.Add(itemModel);
				}

				// This needs to occur after all items are loaded
				if (battleParseObject.ContainsKey("defenderWaves"))
				{
					List<List<string>> waveOfObjectIds = JsonConvert.DeserializeObject<List<List<string>>>(JsonConvert.SerializeObject(battleParseObject.Get<IList<IList<string>>>("defenderWaves")));
					defenderWaves = ArenaHelper.instance.MapWaves(waveOfObjectIds, defenderItems, true);
				}
			}
			
			// Stays null when the Parse object has no loot entry.
			if (battleParseObject.ContainsKey("lootItems"))
			{
				lootItems = LootUtil.ConvertLoots(battleParseObject.Get<IList<Dictionary<string, object>>>("lootItems"));
			}
		}
	}
}
