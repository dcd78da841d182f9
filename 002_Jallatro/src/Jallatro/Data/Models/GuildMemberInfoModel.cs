/*
 * Guild member record that extends the user info model with a squad of unit items. Factory builds
 * it by round-tripping the raw dictionary through JSON, then fills the squad separately from
 * ParseObjects, because JsonIgnore keeps squad out of JSON. Members sort by guild role descending,
 * then by the base ordering.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Jallatro.Utils;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildMemberInfoModel : UserInfoModel
	{
		[JsonIgnore] public List<UnitItemModel> squad; // squad contains only UnitItemModels as these contain all needed info

		public GuildMemberInfoModel() : base() { }

		public override string ToString()
		{
			return GetType().Name + "(objectId=" + objectId + ", name=" + username + ", guildRole=" + guildRole + ")";
		}

		public override int CompareTo(object obj)
		{
			// compare by role first, then by whatever the parent CompareTo method says
			int compare = 0;

			GuildMemberInfoModel otherMember = obj as GuildMemberInfoModel;
			if(otherMember != null) {
				compare = -guildRole.CompareTo(otherMember.guildRole); // role descending
				if(compare == 0) {
					compare = base.CompareTo(obj);
				}
			}

			return compare;
		}

		public static GuildMemberInfoModel Factory(IDictionary<string, object> guildMemberObject)
		{
			GuildMemberInfoModel model = null;

			if(guildMemberObject != null) {
				// The serialize-then-deserialize round trip maps dictionary keys onto matching
				// fields; a null input returns null instead.
				model = (GuildMemberInfoModel)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(guildMemberObject), typeof(GuildMemberInfoModel));
				model.ParseSquad(guildMemberObject);
			}

			return model;
		}

		protected void ParseSquad(IDictionary<string, object> userInfoObject)
		{
			if(userInfoObject != null && userInfoObject.ContainsKey("squad")) {
				// squad stays null unless the key holds a List<object>. Entries that are null, are
				// not ParseObjects or are not unit items are skipped.
				List<object> squadObj = userInfoObject["squad"] as List<object>;
				if(squadObj != null) {
					squad = new List<UnitItemModel>();
					foreach(object obj in squadObj) {
						if(obj != null) {
							Parse.ParseObject itemObj = obj as Parse.ParseObject;
							if(itemObj != null) {
								UnitItemModel itemModel = ParseUtil.GetItemModel(itemObj) as UnitItemModel;
								if(itemModel != null) {
									squad.Add(itemModel);
								}
							}
						}
					}
				}
			}
		}

		public UnitItemModel GetSquadUnitInPosition(int position)
		{
			UnitItemModel unitItem = null;
			if(squad != null) {
				// The whole squad is scanned, so if several in-squad units share a position, the
				// last one wins. Returns null when nothing matches or there is no squad.
				foreach(UnitItemModel item in squad) {
					if(item != null && item.isInSquad && item.squadPosition == position) {
						unitItem = item;
					}
				}
			}
			
			return unitItem;
		}
	}
}
