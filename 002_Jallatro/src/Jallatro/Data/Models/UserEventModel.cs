/*
 * Reads an event's name, points and progress from a Parse object; missing keys leave null or 0.
 */
using System;
using Jallatro.Constants;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserEventModel
	{
		public string objectId;
		public string name;
		public int points;
		public int progress;

		public UserEventModel(ParseObject parseObject)
		{
			objectId = parseObject.ObjectId;
			if (parseObject.ContainsKey("name"))
			{
				name = parseObject.Get<string>("name");
			}
			if (parseObject.ContainsKey("points"))
			{
				points = parseObject.Get<int>("points");
			}
			if (parseObject.ContainsKey("progress"))
			{
				progress = parseObject.Get<int>("progress");
			}
		}

		public override string ToString()
		{
			// Leaves progress out of the text.
			return this.GetType().Name + "(objectId=" + objectId + ", name=" + name + ", points=" + points + ")";
		}
	}
}
