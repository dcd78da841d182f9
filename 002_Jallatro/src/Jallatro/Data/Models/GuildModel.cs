/*
 * Guild summary built from a Parse object. Each scalar field is copied when its key exists and
 * otherwise keeps its default, with memberCount starting at 1. A guild can be cloned shallowly and
 * sorted for guild lists, and its completed boss levels can be refreshed later from a raw list.
 */
using System;
using System.Collections.Generic;
using Parse;
using Jallatro.Utils;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildModel : IComparable, ICloneable
	{
		public string objectId;
		public string name;
		public int memberCount = 1;
		public string message;
		public int requiredUserLevel;
		public bool inviteOnly;
		public int researchGuildChestRewardLevel;
		public int researchGuildChestRewardInvestment;
		public int researchGuildMemberLimitLevel;
		public int researchGuildMemberLimitInvestment;
		public int researchUserXPLevel;
		public int researchUserXPInvestment;
		/// <summary>
		/// Stays null until a non-null list of completed levels is supplied.
		/// </summary>
		public List<string> completedGuildBossLevels;

		/// <summary>
		/// The constructor does not fill this list.
		/// </summary>
		public List<GuildMemberInfoModel> guildMembers;

		public GuildModel(ParseObject parseObject)
		{
			objectId = parseObject.ObjectId;

			if(parseObject.ContainsKey("name")) {
				name = parseObject.Get<string>("name");
			}

			if(parseObject.ContainsKey("memberCount")) {
				memberCount = parseObject.Get<int>("memberCount");
			}

			if(parseObject.ContainsKey("message")) {
				message = parseObject.Get<string>("message");
			}

			if(parseObject.ContainsKey("requiredUserLevel")) {
				requiredUserLevel = parseObject.Get<int>("requiredUserLevel");
			}

			if(parseObject.ContainsKey("inviteOnly")) {
				inviteOnly = parseObject.Get<bool>("inviteOnly");
			}

			if(parseObject.ContainsKey("researchGuildChestRewardLevel")) {
				researchGuildChestRewardLevel = parseObject.Get<int>("researchGuildChestRewardLevel");
			}

			if(parseObject.ContainsKey("researchGuildChestRewardInvestment")) {
				researchGuildChestRewardInvestment = parseObject.Get<int>("researchGuildChestRewardInvestment");
			}

			if(parseObject.ContainsKey("researchGuildMemberLimitLevel")) {
				researchGuildMemberLimitLevel = parseObject.Get<int>("researchGuildMemberLimitLevel");
			}

			if(parseObject.ContainsKey("researchGuildMemberLimitInvestment")) {
				researchGuildMemberLimitInvestment = parseObject.Get<int>("researchGuildMemberLimitInvestment");
			}

			if(parseObject.ContainsKey("researchUserXPLevel")) {
				researchUserXPLevel = parseObject.Get<int>("researchUserXPLevel");
			}

			if(parseObject.ContainsKey("researchUserXPInvestment")) {
				researchUserXPInvestment = parseObject.Get<int>("researchUserXPInvestment");
			}

			if(parseObject.ContainsKey("completedGuildBossLevels")) {
				List<object> objs = parseObject.Get<List<object>>("completedGuildBossLevels");
				UpdateCompletedGuildBossLevels(objs);
			}
		}

		public override string ToString()
		{
			return GetType().Name + "(objectId=" + objectId + ", name=" + name + ")";
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares the completedGuildBossLevels and
		/// guildMembers lists with the original.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Larger guilds come first, then names ascending by culture-sensitive comparison: 30
		/// members sorts before 12, and two 12-member guilds order by name. A null name on this
		/// guild throws when counts tie.
		/// </summary>
		public int CompareTo(object obj)
		{
			int compare = 0;

			if(obj is GuildModel) {
				GuildModel item = obj as GuildModel;
				if(compare == 0) {
					compare = -memberCount.CompareTo(item.memberCount);
				}
				if(compare == 0) {
					compare = name.CompareTo(item.name);
				}
			}

			return compare;
		}

		/// <summary>
		/// A null list leaves the current levels untouched. Otherwise the stored list is replaced,
		/// not merged, keeping only non-empty strings. The foreach casts each element to string, so
		/// a non-string entry throws.
		/// </summary>
		public void UpdateCompletedGuildBossLevels(List<object> completedLevels)
		{
			if(completedLevels == null) {
				return;
			}

			completedGuildBossLevels = new List<string>();
			foreach(string completedLevel in completedLevels) {
				if(!string.IsNullOrEmpty(completedLevel)) {
					completedGuildBossLevels.Add(completedLevel);
				}
			}
		}
	}
}
