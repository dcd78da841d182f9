/*
 * Reads a quest's name and progress from a Parse object, falling back to an empty name and zero
 * progress when a key is missing.
 */
using System;
using Parse;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UserQuestModel
	{
		public string name;
		public int progress;

		public UserQuestModel(ParseObject questParseObject)
		{
			name = string.Empty;
			progress = 0;

			if (questParseObject.ContainsKey("name"))
			{
				name = questParseObject.Get<string>("name");
			}
			if (questParseObject.ContainsKey("progress"))
			{
				progress = questParseObject.Get<int>("progress");
			}
		}

		public override string ToString()
		{
			// Single-line text for logging.
			return String.Format("UserQuestModel: name: {0}, progress: {1}", name, progress);
		}
	}
}
