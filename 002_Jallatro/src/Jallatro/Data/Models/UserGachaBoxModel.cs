/*
 * Reads a gacha box's name, the counts of pulled items and its completion count from a Parse
 * object. It starts from an empty name, an empty dictionary and zero, so that absent keys never
 * leave nulls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using Parse;
using UnityEngine;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserGachaBoxModel
	{
		public string name;
		public Dictionary<string, int> pulledItems;
		public int completeCount;
		
		public UserGachaBoxModel(ParseObject gachaBoxParseObject)
		{
			name = String.Empty;
			pulledItems = new Dictionary<string, int>();
			completeCount = 0;
			if (gachaBoxParseObject.ContainsKey("name"))
			{
				name = gachaBoxParseObject.Get<string>("name");
			}
			
			if (gachaBoxParseObject.ContainsKey("pulledItems"))
			{
				// Entries are added one by one to this model's own dictionary rather than storing
				// the Parse dictionary.
				var pulledItemsObj = gachaBoxParseObject.Get<IDictionary<string, int>>("pulledItems");
				// A null value leaves the dictionary empty.
				if (pulledItemsObj != null) 
				{
					foreach (string key in pulledItemsObj.Keys) 
					{
						pulledItems.Add(key, pulledItemsObj[key]);
					}
				}
			}

			if (gachaBoxParseObject.ContainsKey("completeCount"))
			{
				completeCount = gachaBoxParseObject.Get<int>("completeCount");
			}
		}
		
		public override string ToString()
		{
			// Prints the pulled items as JSON.
			return string.Format("UserGachaBoxModel: name: {0}, pulledItems:{1}, completeCount: {2}", name, JsonConvert.SerializeObject(pulledItems), completeCount);	
		}
	}
}
