/*
 * Loads JSON game configuration on demand, deserializes it into the type the caller asks for, and
 * caches the result by directory and key so later lookups return the same object. GetGameConfig
 * checks the cache first. On a miss, folders outside the remote list try a "data/" resource path
 * and then a bare path; anything still missing falls back to UltraAssetManager.LoadConfig, with
 * its flag true only for remote folders. Overrides passed to SetOverrides are patched into configs
 * field by field through reflection, either when a config is first loaded or, for entries already
 * cached, at the moment SetOverrides runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Jallatro;
using Jallatro.Animation;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class GameConfigManager : MonoBehaviourSingleton<GameConfigManager> 
{
    #region MONOBEHAVIOUR METHODS

    private void Awake()
    {
        // keep loading between scene loads
        DontDestroyOnLoad(gameObject);
    }

    #endregion
    #region CONFIG CACHE

    /// <summary>
    /// Folders listed here skip both local resource lookups and are loaded only through LoadConfig
    /// with its flag set to true.
    /// </summary>
    private static List<string> REMOTE_CONFIG_FOLDERS = new List<string>() { "items", "arena", "campaign_levels", "guild_boss_levels", "themes" };

    public void PreWarm()
    {
        // Loads and caches the quest item configs ahead of use; the returned list itself is
        // discarded.
        List<QuestItemConfig> questItemConfigs = GetGameConfig<List<QuestItemConfig>>("config", "quest_items");
    }

    /// <summary>
    /// Replaces any cached entry for directory/key with data deserialized as T, while a null data
    /// leaves an existing entry untouched. Unlike GetGameConfig, no overrides are applied on this
    /// path.
    /// </summary>
    public void UpdateConfigCache<T>(string directory, string key, TextAsset data)
    {
        // check to see if this config item exists in the cache
        if (!m_cache.ContainsKey(directory))
        {
            m_cache[directory] = new Dictionary<string, object>();
        }

        // deserialize the TextAsset into our target class and cache it.
        JsonConverter[] converters = {};
        if (data != null)
        {
            m_cache[directory][key] = JsonConvert.DeserializeObject<T>(data.text, converters);
        }
    }

    #endregion
    #region CONFIG RETRIEVAL

    // get an animation json object
    public AnimationData GetAnimationData(string key)
    {
        return GetGameConfig<AnimationData>("animation", key);
    }

    // returns a game configuration object cast to its expected type
    public T GetGameConfig<T>(string directory, string key)
    {
        // check to see if this config item exists in the cache
        if (!m_cache.ContainsKey(directory))
        {
            m_cache[directory] = new Dictionary<string, object>();
        }
        // Only a cache miss triggers loading, and a failed load caches nothing, so the next call
        // for the same key tries again.
        if (!m_cache[directory].ContainsKey(key))
        {
            TextAsset asset = null;

            // if this is in one of the remote config folders, don't look there.
            // otherwise check the game's local data dir or the animation folder
            if (!REMOTE_CONFIG_FOLDERS.Contains(directory))
            {
                // Example: directory "config" with key "gacha_boxes" tries
                // "data/config/gacha_boxes" first, then "config/gacha_boxes".
                string dataPath = "data/" + directory + "/" + key;
                asset = MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource(dataPath) as TextAsset;

                if (asset == null)
                {
                    dataPath = directory + "/" + key;
                    asset = MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource(dataPath) as TextAsset;
                }
            }
            
            if (asset == null)
            {
                if (REMOTE_CONFIG_FOLDERS.Contains(directory))
                {
                    asset = UltraAssetManager.LoadConfig(key, true);
                }
                else
                {
                    asset = UltraAssetManager.LoadConfig(key, false);
                }
            }

            // deserialize the TextAsset into our target class and cache it.
            if (asset != null)
            {
                T config = JsonConvert.DeserializeObject<T>(asset.text);
                // Overrides are patched in before caching, so every later caller receives the
                // already patched object.
                ApplyOverrides(directory, key, config);
                m_cache[directory][key] = config;
            }
        }

        // return the cached data
        if (m_cache[directory].ContainsKey(key))
        {
            // This cast throws if the same directory/key was cached earlier under a different
            // type.
            return (T)m_cache[directory][key];
        }
        return default(T);
    }

    #endregion
    #region OVERRIDES

    public void SetOverrides(Dictionary<string, Dictionary<string, object>> overrides)
    {
        m_overrides = overrides;

        // Only entries already in the cache are patched here; entries loaded later get their
        // overrides inside GetGameConfig.
        foreach (var directory in m_cache.Keys)
        {
            foreach (var innerKey in m_cache[directory].Keys)
            {
                if (m_overrides != null && m_overrides.ContainsKey(directory) && m_overrides[directory].ContainsKey(innerKey))
                {
                    ApplyOverrides(directory, innerKey, m_cache[directory][innerKey]);
                    Debug.LogWarning("Overrides were set for a config file that has already been accessed " + directory + "/" + innerKey);
                }
            }
        }
    }

    private void ApplyOverrides(string directory, string key, object config)
    {
        if (m_overrides != null && m_overrides.ContainsKey(directory) && m_overrides[directory].ContainsKey(key))
        {
            // Each override entry is expected to map field names to replacement values.
            var overrides = m_overrides[directory][key] as Dictionary<string, object>;
            if (overrides != null)
            {
                // Patch on overrides using reflection
                Type type = config.GetType();
                object deserializedOverrides = null;
                try
                {
                    var jsonString = JsonConvert.SerializeObject(overrides);
                    // Round-tripping the dictionary through JSON into a fresh instance of the
                    // config's runtime type converts each raw value to its field's type. If this
                    // fails, the error is logged and the config is left unchanged.
                    deserializedOverrides = JsonConvert.DeserializeObject(jsonString, type);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to deserialize config " + type + " with error " + ex.Message);
                }
                if (deserializedOverrides != null)
                {
                    FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    foreach (var field in fields)
                    {
                        // Matching uses the C# field name, so fields absent from the override
                        // dictionary keep their loaded values.
                        if (overrides.ContainsKey(field.Name))
                        {
                            var overrideValue = field.GetValue(deserializedOverrides);
                            field.SetValue(config, ReflectionUtil.GetCopy(overrideValue));
                        }
                    }
                }
            }
            else
            {
                // Reached when an override exists for this directory/key but is not a
                // Dictionary<string, object>.
                Debug.LogWarning("Game config overrides only supports Dictionary<string, object> types.");
            }
        }
    }

    #endregion
    #region MEMBER VARIABLES

    private Dictionary<string, Dictionary<string, object>> m_cache = new Dictionary<string, Dictionary<string, object>>();
    private Dictionary<string, Dictionary<string, object>> m_overrides = new Dictionary<string, Dictionary<string, object>>();

    #endregion
}
