/*
 * Tracks one achievement statistic's count on the client and flags it dirty when a local change is
 * waiting to be sent. UpdateModel loads the stored count without touching the flag.
 * IncrementCount, SetCount and SetMaxCount change the count and set the flag; SetCount and
 * SetMaxCount set it only when the value actually changes. GetTransactionPayload returns the
 * pending count once and clears the flag, so a second call returns null until the next change.
 */
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Data.Models;

namespace Jallatro.Data.Entry
{
	public class AchievementEntry
	{
		public AchievementEntry(string stat)
		{
			name = stat;
			count = 0;
		}

		public string name { get; private set; }
		public int count { get; private set; }
		public bool isDirty { get; private set; }

		public void UpdateModel(UserAchievementModel model)
		{
			if (model == null)
			{
				Debug.LogWarning("AchievementEntry.UpdateModel: model is null or empty.");
				return;
			}

			count = model.count;
		}

		public void IncrementCount(int delta)
		{
			count += delta;
			isDirty = true;
		}

        public void SetCount(int value)
		{
			if (count != value)
			{
                count = value;
				isDirty = true;
			}
		}

		/// <summary>
		/// Only ever raises the count: with count 5, max 3 leaves it at 5, while max 8 sets it to 8
		/// and marks it dirty.
		/// </summary>
		public void SetMaxCount(int max)
		{
			if (max > count)
			{
				count = max;
				isDirty = true;
			}
		}

		public Dictionary<string, object> GetTransactionPayload()
		{
			Dictionary<string, object> payload = null;

			if (isDirty)
			{
				payload = new Dictionary<string, object>()
				{
					{ "count", count },
				};

				isDirty = false;
			}
			
			return payload;
		}
	}
}
