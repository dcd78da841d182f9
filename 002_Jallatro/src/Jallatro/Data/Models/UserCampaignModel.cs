/*
 * Holds a campaign's name, ascension and progress list, either empty or read from a Parse object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserCampaignModel
	{
		/// <summary>
		/// This name is kept unless the Parse object has its own name key.
		/// </summary>
		public string name = "campaign_default";
		public string objectId;
		public int ascension;
		public IList<int> progress;

		/// <summary>
		/// Leaves objectId and progress null and ascension at 0.
		/// </summary>
		public UserCampaignModel()
		{		
		}

		public UserCampaignModel(ParseObject parseObject)
		{
			objectId = parseObject.ObjectId;
			
			if (parseObject.ContainsKey("name"))
			{
				name = parseObject.Get<string>("name");
			}
			
			if (parseObject.ContainsKey("ascension"))
			{
				ascension = parseObject.Get<int>("ascension");
			}
			
			if (parseObject.ContainsKey("progress"))
			{
				// The list is stored as Parse returns it.
				progress = parseObject.Get<IList<int>>("progress");
			}
		}	
	}
}
