using UnityEngine;
using Jallatro.Data.Config;

// THIS SCRIPT CONTAINS CONTENT SPECIFIC TO THIS PROJECT

namespace Jallatro.Helpers
{
	public class RoadHelper
	{

		#region Singleton

		private static readonly RoadHelper m_instance = new RoadHelper();

		public static RoadHelper instance {
			get {
				return m_instance;
			}
		}

		#endregion

		#region Configs

		// Gets the config for roads
		public RoadsConfig GetConfig()
		{
			return GameConfigManager.instance.GetGameConfig<RoadsConfig>("config", "roads");
		}

		#endregion

		// Indicates if the user can edit roads
		public bool CanEditRoads()
		{
			bool canEditRoads = false;

			RoadsConfig config = GetConfig();
			if (config != null && ItemHelper.instance.GetKeepLevel() >= config.requiredKeepLevel)
			{
				canEditRoads = true;
			}

			return canEditRoads;
		}

		// Gets the road limit for a specific keep level
		public int GetKeepLevelLimit(int keepLevel)
		{
			int limit = int.MaxValue;

			// Don't enforce any limit while spawning buildings in level editor
			BaseSceneController currentSceneController = GameHelper.GetSceneController();
			if (!(currentSceneController is EditLevelSceneController))
			{
				RoadsConfig config = GetConfig();
				if (config != null)
				{
					int[] levelLimits = config.keepLevelLimits;
					if (levelLimits != null && levelLimits.Length > 0)
					{
						// Get level limit for keep level since keepLevelLimits is a 0-based array
						int zeroBasedKeepLevel = keepLevel - 1;
						if (zeroBasedKeepLevel < levelLimits.Length)
						{
							limit = levelLimits[zeroBasedKeepLevel];
						}
						else
						{
							// If beyond the limit, just choose the last value
							limit = levelLimits[levelLimits.Length - 1];
							Debug.LogWarning("Keep level exceeded configured road level limits.  Using max configured limit.");
						}
					}
					else
					{
						Debug.LogWarning("Level limits are not set.");
					}
				}
				else
				{
					Debug.LogWarning("Road config is not set.");
				}
			}

			return limit;
		}

		// Gets the road limit for the current keep level
		public int GetKeepLevelLimit()
		{
			return GetKeepLevelLimit(ItemHelper.instance.GetKeepLevel());
		}

	}

}
