/*
 * Routes progress updates for quest objectives to every active quest whose objective matches a
 * type ("trigger" or "lifetime") and a stat. Each public method fixes the type and the kind of
 * update, then hands off to one dispatcher. The dispatcher either applies the change to
 * QuestManager's active quests or, while QuestManager is not yet initialized, queues it in a list
 * held by the shared singleton. ApplyCachedQuestObjectives must be called once QuestManager is
 * initialized to replay the queued updates in their original order.
 */
using System.Collections.Generic;

using UnityEngine;

using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class ObjectiveHelper
	{
		private const string UPDATE_INCREMENT = "increment";
		private const string UPDATE_SET = "set";
		private const string UPDATE_SET_MAX = "setMax";

		/// <summary>
		/// Holds updates received before QuestManager is initialized, in arrival order; only
		/// ApplyCachedQuestObjectives empties it.
		/// </summary>
		private List<CachedObjectiveEntry> m_cachedQuestObjectives = new List<CachedObjectiveEntry>();

		#region Singleton
		private static readonly ObjectiveHelper m_instance = new ObjectiveHelper();
		public static ObjectiveHelper instance
		{
		    get
		    {
		        return m_instance;
		    }
		}
		#endregion
		

		#region Helpers
		/// <summary>
		/// A quest matches only when both its objective type and its stat equal the requested ones,
		/// so a "lifetime" update never touches a "trigger" objective with the same stat.
		/// </summary>
		private bool HasObjective(Dictionary<string, object> objective, string type, string stat)
		{
			string checkType = Jallatro.Utils.ObjectiveUtil.GetObjectiveType(objective);
			string checkStat = Jallatro.Utils.ObjectiveUtil.GetObjectiveStat(objective);
			return checkType == type && checkStat == stat;
		}

		/// <summary>
		/// An objective is met once progress reaches its count, e.g. a count of 5 is met at
		/// progress 5 or more.
		/// </summary>
		public bool MeetsObjective(Dictionary<string, object> objective, int progress)
		{
			int count = Jallatro.Utils.ObjectiveUtil.GetObjectiveCount(objective);
			return progress >= count;
		}

		public int GetInitialObjectiveProgress(Dictionary<string, object> objective)
		{
			int initial = 0;
			return initial;
		}
		#endregion
		

		#region Objectives
		public void IncrementTriggerObjectives(string stat, int delta = 1)
		{
			UpdateQuestObjectives("trigger", UPDATE_INCREMENT, stat, delta);

			_debug("incrementing trigger: " + stat + " by " + delta);
		}

		public void IncrementLifetimeObjectives(string stat, int delta)
		{
			UpdateQuestObjectives("lifetime", UPDATE_INCREMENT, stat, delta);

			_debug("incrementing lifetime: " + stat + " by " + delta);
		}

		public void SetLifetimeObjectives(string stat, int value)
		{
			UpdateQuestObjectives("lifetime", UPDATE_SET, stat, value);

			_debug("setting lifetime: " + stat + " by " + value);
		}

		public void SetMaxTriggerObjectives(string stat, int max)
		{
			UpdateQuestObjectives("trigger", UPDATE_SET_MAX, stat, max);

			_debug("setting max trigger: " + stat + " by " + max);
		}

		public void SetMaxLifetimeObjectives(string stat, int max)
		{
			UpdateQuestObjectives("lifetime", UPDATE_SET_MAX, stat, max);

			_debug("setting max lifetime: " + stat + " by " + max);
		}
		#endregion
		

		#region Quests
		private void UpdateQuestObjectives(string type, string update, string stat, int value)
		{
			// Before initialization the update is stored instead of applied, and no quest is
			// checked until replay.
			if (!QuestManager.instance.initialized)
			{
				CachedObjectiveEntry entry = new CachedObjectiveEntry();
				entry.type = type;
				entry.update = update;
				entry.stat = stat;
				entry.value = value;
				m_cachedQuestObjectives.Add(entry);

				_debug("QuestManager not initialized, caching quest update: " + entry.ToString());
				return;
			}

			List<Data.Entry.QuestEntry> quests = QuestManager.instance.activeQuests;

			if (quests == null)
			{
				return;
			}

			foreach (Data.Entry.QuestEntry quest in quests)
			{
				if (!HasObjective(quest.objective, type, stat))
				{
					continue;
				}

				// Update kinds are compared as strings; an unknown kind logs one warning for each
				// matching quest and changes nothing.
				if (update == UPDATE_INCREMENT)
				{
					quest.IncrementProgress(value);
				}
				else if (update == UPDATE_SET)
				{
					quest.SetProgress(value);
				}
				else if (update == UPDATE_SET_MAX)
				{
					quest.SetMaxProgress(value);
				}
				else
				{
					_warn("update type in not supported: " + update);
				}
			}
		}

		public void ApplyCachedQuestObjectives()
		{
			if (!QuestManager.instance.initialized)
			{
				_warn("QuestManager is not initialized, not applying cached quest objectives.");
				return;
			}

			// QuestManager is initialized at this point, so each replayed update goes straight to
			// the quests instead of being cached again.
			foreach (CachedObjectiveEntry entry in m_cachedQuestObjectives)
			{
				UpdateQuestObjectives(entry.type, entry.update, entry.stat, entry.value);

				_debug("applying cached quest update: " + entry.ToString());
			}

			// The queue is cleared only after every entry is replayed; the early return above
			// leaves it intact for a later call.
			m_cachedQuestObjectives = new List<CachedObjectiveEntry>();
		}
		#endregion
		

		#region Logging
		private static void _debug(string message)
		{
		}

		private static void _warn(string message)
		{
			UnityEngine.Debug.LogWarning("ObjectiveHelper WARN: " + message);
		}
		#endregion

		private class CachedObjectiveEntry
		{
			public string type;
			public string update;
			public string stat;
			public int value;

			public override string ToString()
			{
				return "type: " + type
					+ ", update:" + update
					+ ", stat: " + stat
					+ ", value: " + value;
			}
		}
	}
}
