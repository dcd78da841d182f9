/*
 * Copies a tournament entry's Parse object ID, timestamp and points. A missing key leaves its
 * field at 0, and ToString formats all three for logs.
 */
using Parse;
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserTournamentModel
	{
		public string objectId;
		public int timestamp;
		public int points;

		public UserTournamentModel(ParseObject parseObject)
		{
			objectId = parseObject.ObjectId;

			if (parseObject.ContainsKey("timestamp"))
			{
				timestamp = parseObject.Get<int>("timestamp");
			}

			if (parseObject.ContainsKey("points"))
			{
				points = parseObject.Get<int>("points");
			}
		}

		public override string ToString()
		{
			return GetType().Name + "(objectId=" + objectId + ", timestamp=" + timestamp + ", points=" + points + ")";
		}
	}
}
