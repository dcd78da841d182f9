/*
 * Holds a user's profile, guild and VIP data, sorts users by level and then by name, and builds an
 * instance from a raw dictionary.
 */
using System;
using System.Collections.Generic;
using Jallatro.Constants;
using Newtonsoft.Json;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserInfoModel: IComparable
	{
		public string objectId;
		public string username;
		public int level;
		public int tier;
		public int medals;
		public Dictionary<string, Dictionary<string, int>> buildingsResearchLevels = new Dictionary<string, Dictionary<string, int>>();
		public int lastLoginBonusAt;
		public string guildObjectId;
		public string guildName;
		public GuildMemberRole guildRole;
		public int vipPoints;
		public int vipTimestamp;

		public UserInfoModel()
		{
		}

		override public string ToString()
		{
			return this.GetType().Name + "(objectId=" + objectId + ", name=" + username + ")";
		}

		/// <summary>
		/// Higher levels come first: level 10 against level 5 gives -1. Equal levels fall back to
		/// ordinal-insensitive name order. A null own username, or an argument that is not a
		/// UserInfoModel, gives 0.
		/// </summary>
		public virtual int CompareTo(Object obj)
		{
			int compareValue = 0;
			UserInfoModel userInfoModel = obj as UserInfoModel;
			if (userInfoModel != null)
			{
				// Use descending order on level
				if (compareValue == 0)
				{
					compareValue = -(level.CompareTo(userInfoModel.level));
				}
				
				// Sort ascending by username
				if (compareValue == 0)
				{
					if (username != null)
					{
						compareValue = username.CompareTo(userInfoModel.username);
					}
				}
			}
			return compareValue;
		}
		
		/// <summary>
		/// A null dictionary gives null. Otherwise the dictionary is serialized to JSON and read
		/// back, so its keys fill the fields with matching names.
		/// </summary>
		public static UserInfoModel Factory(IDictionary<string, object> userInfoObject)
		{
			UserInfoModel userInfoModel = null;
			
			if (userInfoObject != null)
			{
				userInfoModel = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(userInfoObject), typeof(UserInfoModel)) as UserInfoModel;
			}

			return userInfoModel;
		}
	}
}
