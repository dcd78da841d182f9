/*
 * Guild invite built from a Parse object. The timestamp is copied when present, and the guild and
 * sender are read as nested dictionaries to get their ids, the guild name and the sender's network
 * username.
 */
using System;
using System.Collections.Generic;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildInviteModel
	{
		public string objectId;
		public int timestamp;
		public string guildObjectId;
		public string guildName;
		public string senderObjectId;
		public string senderUsername;

		public GuildInviteModel(ParseObject parseObject) {
			objectId = parseObject.ObjectId;

			if(parseObject.ContainsKey("timestamp")) {
				timestamp = parseObject.Get<int>("timestamp");
			}

			if(parseObject.ContainsKey("guild")) {
				// Keys missing from a nested dictionary leave the matching fields null, as do
				// values that are not strings.
				IDictionary<string, object> guild = parseObject.Get<IDictionary<string, object>>("guild");
				if(guild.ContainsKey("objectId")) {
					guildObjectId = guild["objectId"] as string;
				}

				if(guild.ContainsKey("name")) {
					guildName = guild["name"] as string;
				}
			}

			if(parseObject.ContainsKey("sender")) {
				IDictionary<string, object> sender = parseObject.Get<IDictionary<string, object>>("sender");
				if(sender.ContainsKey("objectId")) {
					senderObjectId = sender["objectId"] as string;
				}

				if(sender.ContainsKey("networkUsername")) {
					senderUsername = sender["networkUsername"] as string;
				}
			}
		}
	}
}
