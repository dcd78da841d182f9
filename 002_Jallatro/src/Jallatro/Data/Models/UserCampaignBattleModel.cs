/*
 * Reads a campaign battle's name, level, stars and available loot from a Parse object.
 */
using Parse;
using System;
using System.Collections.Generic;
using Jallatro.Utils;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserCampaignBattleModel
	{
		public string objectId;

		public string name;

		public int level;
		
		public int stars;

		public List<LootModel> availableLoot;
		
		public UserCampaignBattleModel(ParseObject battleParseObject)
		{
			// Each field whose key is missing keeps its default: null for strings and the loot
			// list, 0 for the numbers.
			objectId = battleParseObject.ObjectId;
			
			if (battleParseObject.ContainsKey("name"))
			{
				name = battleParseObject.Get<string>("name");
			}
			
			if (battleParseObject.ContainsKey("level"))
			{
				level = battleParseObject.Get<int>("level");
			}
			
			if (battleParseObject.ContainsKey("stars"))
			{
				stars = battleParseObject.Get<int>("stars");
			}
			
			if (battleParseObject.ContainsKey("availableLoot"))
			{
				// LootUtil turns each raw dictionary into a loot model.
				availableLoot = LootUtil.ConvertLoots(battleParseObject.Get<IList<Dictionary<string, object>>>("availableLoot"));
			}
		}
	}
}
