/*
 * Reads a quest objective dictionary: its type ("lifetime" or "trigger"), the stat it tracks and
 * the count the stat must reach. A missing key gives null or 0.
 */
using System;
using System.Collections.Generic;
using Jallatro.Constants;

namespace Jallatro.Utils
{
	public class ObjectiveUtil
	{
		public static string GetObjectiveType(Dictionary<string, object> objective)
		{
			return GetValue(objective, ObjectiveKey.TYPE) as string;
		}

		public static string GetObjectiveStat(Dictionary<string, object> objective)
		{
			return GetValue(objective, ObjectiveKey.STAT) as string;
		}

		public static int GetObjectiveCount(Dictionary<string, object> objective)
		{
			object count = GetValue(objective, ObjectiveKey.COUNT);
			return (count != null) ? Convert.ToInt32(count) : 0;
		}

		private static object GetValue(Dictionary<string, object> objective, string key)
		{
			object value = null;
			if (objective != null)
			{
				objective.TryGetValue(key, out value);
			}
			return value;
		}
	}
}
