/*
 * Reads an achievement name and count from a Parse object, with an empty name and zero as
 * defaults.
 */
using Parse;
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserAchievementModel
	{
		public string name;
		public int count;
		
		public UserAchievementModel(ParseObject achievementParseObject)
		{
			name = String.Empty;
			count = 0;
			
			// A missing key keeps the default rather than throwing.
			if (achievementParseObject.ContainsKey("name"))
			{
				name = achievementParseObject.Get<string>("name");
			}
			
			if (achievementParseObject.ContainsKey("count"))
			{
				count = achievementParseObject.Get<int>("count");
			}
		}
		
		public override string ToString()
		{
			return string.Format("UserAchievementModel: name: {0}, count: {1}", name, count);	
		}
		
	}
}
