/*
 * Guild chat message that can be built from a Parse object, copying each field only when its key
 * exists. Sender id and username come from a nested sender dictionary. Messages sort by timestamp
 * ascending, oldest first.
 */
using System;
using System.Collections.Generic;
using Parse;
using Jallatro.Constants;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildChatModel : IComparable
	{
		public string objectId;

		public int timestamp;

		public string senderObjectId;

		public string senderUsername;

		public string message;

		public GuildChatType type;

		public GuildChatModel() { }

		public GuildChatModel(ParseObject parseObject) {
			objectId = parseObject.ObjectId;

			if(parseObject.ContainsKey("timestamp")) {
				timestamp = parseObject.Get<int>("timestamp");
			}

			if(parseObject.ContainsKey("message")) {
				message = parseObject.Get<string>("message");
			}

			if(parseObject.ContainsKey("type")) {
				type = Jallatro.Utils.EnumUtil.Parse<GuildChatType>(parseObject.Get<string>("type"));
			}

			if(parseObject.ContainsKey("sender")) {
				IDictionary<string, object> sender = parseObject.Get<IDictionary<string, object>>("sender");
				if(sender.ContainsKey("objectId")) {
					// The as cast leaves the field null when the stored value is not a string.
					senderObjectId = sender["objectId"] as string;
				}

				if(sender.ContainsKey("networkUsername")) {
					senderUsername = sender["networkUsername"] as string;
				}
			}
		}

		/// <summary>
		/// Objects that are not GuildChatModel compare as equal (0).
		/// </summary>
		public int CompareTo(object obj)
		{
			int compare = 0;

			if(obj is GuildChatModel) {
				GuildChatModel chat = obj as GuildChatModel;
				compare = timestamp.CompareTo(chat.timestamp);
			}

			return compare;
		}
	}
}
