/*
 * Guild tournament standing built from a Parse object. The guild pointer becomes a full
 * GuildModel, and timestamp and points are copied when present.
 */
using System;
using Newtonsoft.Json.Linq;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildTournamentModel
	{
		public string objectId;
		public GuildModel guild;
		public int timestamp;
		public int points;

		public GuildTournamentModel(ParseObject parseObject) {

			objectId = parseObject.ObjectId;

			if(parseObject.ContainsKey("guild")) {
				// Builds the guild from whatever fields the nested guild object carries; absent
				// fields keep GuildModel's defaults.
				guild = new GuildModel(parseObject.Get<ParseObject>("guild"));
			}

			if(parseObject.ContainsKey("timestamp")) {
				timestamp = parseObject.Get<int>("timestamp");
			}

			if(parseObject.ContainsKey("points")) {
				points = parseObject.Get<int>("points");
			}
		}

		public override string ToString()
		{
			return GetType().Name + "(objectId=" + objectId + ", timestamp=" + timestamp + ", points=" + points + ")";
		}
	}
}
