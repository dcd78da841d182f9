/*
 * Supplies setup for offline battles as a singleton that persists across scenes. The offline type
 * selects both the config key read from GameConfigManager and the factory method that builds the
 * battle manifest. The config is fetched on first use and then kept, and the attacker and defender
 * item lists are converted from it.
 */
using System.Collections.Generic;

using UnityEngine;

using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class OfflineHelper : MonoBehaviourSingleton<OfflineHelper>
	{
		public enum OfflineType
		{
			Normal,
			Arena
		}

		private OfflineType m_type;

		private OfflineConfig m_config;

		/// <summary>
		/// Loaded lazily on first access and kept once non-null, so the key chosen from m_type at
		/// that moment stays in use; a null result is retried on the next access.
		/// </summary>
		public OfflineConfig config
		{
			get
			{
				if (m_config == null)
				{
					string key = string.Empty;
					if (m_type == OfflineType.Arena)
					{
						key = "offline_init_arena";
					}
					else
					{
						key = "offline_init";
					}

					m_config = GameConfigManager.instance.GetGameConfig<OfflineConfig>("config", key);
				}
				return m_config;
			}
		}

		#region Setup
		void Awake()
		{
			// Keeps this object alive across scene loads, so the cached config persists.
			DontDestroyOnLoad(gameObject);
		}
		#endregion
		

		#region Helpers
		public BattleManifest GetOfflineManifest()
		{
			BattleManifest manifest = null;
			if (m_type == OfflineType.Arena)
			{
				manifest = BattleManifestFactory.CreateOfflineArena();
			}
			else
			{
				manifest = BattleManifestFactory.CreateOffline();
			}
			return manifest;
		}

		public List<ItemModel> GetAttackerItems()
		{
			List<ItemModel> items = new List<ItemModel>();
			// Returns an empty list rather than null when the config or its item list is missing.
			if (config != null && config.attackerItems != null)
			{
				items = ItemUtil.ConvertItems(config.attackerItems);
			}
			return items;
		}

		public List<ItemModel> GetDefenderItems()
		{
			List<ItemModel> items = new List<ItemModel>();
			if (config != null && config.defenderItems != null)
			{
				items = ItemUtil.ConvertItems(config.defenderItems);
			}
			return items;
		}
		#endregion
	}
}
