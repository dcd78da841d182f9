/*
 * Holds game-wide static data and helpers: a map from item type to its resource folder prefix, and
 * a random default username built from configured names.
 */
using System;
using System.Collections.Generic;

namespace Jallatro.Utils
{
	public class GameUtil
	{
		/// <summary>
		/// Each value ends with a slash so a resource name can be appended directly, as in "Rings/"
		/// + name.
		/// </summary>
		public static Dictionary<ItemType, string> LOCAL_RESOURCE_MAP = new Dictionary<ItemType, string>()
		{
			{ ItemType.AmuletItem, "Amulets/" },
			{ ItemType.RingItem, "Rings/" },
			{ ItemType.UnitItem, "Units/" },
			{ ItemType.WeaponItem, "Weapons/" }
		};

		public GameUtil ()
		{			
		}

		public static string GetDefaultUsername()
		{
			string defaultUsername = string.Empty;
			string[] defaultNames = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<string[]>("config", "default_names");
			// The integer Random.Range excludes its upper bound, so the index runs from 0 to
			// Length-1 and the suffix from 1 to 999; for example, "Knight" and 42 give "Knight42".
			// The configured array must not be empty.
			int randomNameIndex = UnityEngine.Random.Range(0, defaultNames.Length);

			defaultUsername = defaultNames[randomNameIndex] + UnityEngine.Random.Range(1, 1000);

			return defaultUsername;
		}

		public static bool IsUsingMobileControls()
		{
			return true;
		}
	}
}
