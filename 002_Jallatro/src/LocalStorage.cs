/*
 * Typed values kept on the device in PlayerPrefs under the keys of LocalStorageConstants or keys
 * built by the callers. Every value is stored as its invariant string, so Get<T> reads back bool,
 * int, float or string alike; a missing key gives the caller's default. Set writes at once and
 * flushes PlayerPrefs to disk only when save is true.
 */
using System;
using System.Globalization;
using UnityEngine;

public class LocalStorage
{
	public static T Get<T>(string key, T defaultValue)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			return defaultValue;
		}

		return (T)Convert.ChangeType(PlayerPrefs.GetString(key), typeof(T), CultureInfo.InvariantCulture);
	}

	public static void Set(string key, object value, bool save = false)
	{
		PlayerPrefs.SetString(key, Convert.ToString(value, CultureInfo.InvariantCulture));

		if (save)
		{
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// T names what the value stands for; the value is stored as it is, so a timestamp set with
	/// Set&lt;DateTime&gt; reads back with Get(key, 0).
	/// </summary>
	public static void Set<T>(string key, object value, bool save = false)
	{
		Set(key, value, save);
	}

	public static void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Key of the flag recording that the player has seen the feature or event with this name.
	/// </summary>
	public static string GetHasSeenKey(string name)
	{
		return name + "_has_seen";
	}

	/// <summary>
	/// Key of the time (in seconds) at which the player last saw the feature or event with this name.
	/// </summary>
	public static string GetLastSeenKey(string name)
	{
		return name + "_last_seen";
	}
}
