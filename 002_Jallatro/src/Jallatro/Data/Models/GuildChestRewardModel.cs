/*
 * Guild chest reward entry built from a Parse object, copying the timestamp, unlock flag, user and
 * rewards when present.
 */
using System;
using System.Collections.Generic;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GuildChestRewardModel
	{
		public string objectId;
		public int timestamp;
		public bool unlock;
		public string userObjectId;
		public string username;
		public IDictionary<string, object> rewards;

		public GuildChestRewardModel(ParseObject parseObject) {
			objectId = parseObject.ObjectId;

			if(parseObject.ContainsKey("timestamp")) {
				timestamp = parseObject.Get<int>("timestamp");
			}

			if(parseObject.ContainsKey("unlock")) {
				unlock = parseObject.Get<bool>("unlock");
			}

			// Check to see if there is a cloud function server object or returned pointer to userObject.
			// The objectId is the only value in the pointer object.
			if(parseObject.ContainsKey("user")) {
				// The user field is first read as a plain dictionary. If anything in this block
				// throws, the catch reads the field as a ParseObject instead and takes its
				// ObjectId, because the untyped catch handles any exception, not only a type
				// mismatch.
				try {
					IDictionary<string, object> user = parseObject.Get<IDictionary<string, object>>("user");
					if(user.ContainsKey("objectId")) {
						userObjectId = user["objectId"] as string;
					}

					if(user.ContainsKey("networkUsername")) {
						username = user["networkUsername"] as string;
					}
				} catch {
					ParseObject user = parseObject.Get<ParseObject>("user");
					userObjectId = user.ObjectId;

					if(user.ContainsKey("networkUsername")) {
						username = user.Get<string>("networkUsername");
					}
                }
			}

			if(parseObject.ContainsKey("rewards")) {
				// rewards stays null when the key is missing.
				rewards = parseObject.Get<IDictionary<string, object>>("rewards");
			}
		}
	}
}
