/*
 * Editor-only assertion, warning and logging helpers, which pause the editor on failed assertions,
 * sit beside an always-compiled JSON object dump, a start-up emulation routine and a debug-log
 * flag persisted in local storage.
 */
using UnityEngine;
using System.Diagnostics;
using Jallatro;
using Newtonsoft.Json;

public class DebugUtil
{
	private const string DEBUG_LOG_KEY = "debug_log";
	public static int Count = 0;
	public static bool State = false;

	/// <summary>
	/// Marked Conditional on UNITY_EDITOR, so calls and their argument expressions are dropped from
	/// builds without that symbol.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void Assert(bool comparison, string message)
	{
		if(comparison == false)
		{
			UnityEngine.Debug.Log("[ASSERTION FAILED] " + message);
			UnityEngine.Debug.Break();
		}
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void Assert(bool comparison)
	{
		if(comparison == false)
		{
			UnityEngine.Debug.Log("[ASSERTION FAILED]");
			UnityEngine.Debug.Break();
		}
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void Warn(bool comparison, string message)
	{
		if(comparison == false)
		{
			UnityEngine.Debug.Log("[WARNING TRIGGERED] " + message);
		}
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void ConditionalLog(bool doLogMessage, string message)
	{
		if (doLogMessage != false)
		{
			UnityEngine.Debug.Log(message);
		}
	}

	[Conditional("UNITY_EDITOR")]
	public static void Log(string message)
	{
		UnityEngine.Debug.Log(message);
	}

	/// <summary>
	/// Not conditional, so it also runs in player builds; Newtonsoft serializes the object to
	/// indented JSON before it is logged.
	/// </summary>
	public static void LogObject(object obj)
	{
		UnityEngine.Debug.Log(JsonConvert.SerializeObject(obj, Formatting.Indented));
	}
	
	public static bool True
	{
		get
		{
			return true;
		}
	}

	public static void EmulateStartGame()
	{
		// Runs only for a nonzero start level: it adds a GameConfigInitializer, starts the
		// session, keeps Loom's component across scenes when no object named Loom exists, then
		// initializes the asset manager.
		if(SessionManager.instance.StartLevel != 0)
		{
			GameObject startGameEmulatorObject = new GameObject("StartEmulator");
			startGameEmulatorObject.AddComponent<GameConfigInitializer>();
				SessionManager.instance.SessionStart();
				GameObject loomGameObject = GameObject.Find("Loom");

				if (loomGameObject == null)
				{
					GameObject.DontDestroyOnLoad(Loom.Current.GetComponent<Loom>());
				}

				UltraAssetManager.instance.Init(()=>{
					
				});
		}
	}

	public static bool GetDebugLogValue()
	{
		// Defaults to false when nothing is stored under the key.
		bool debugLogValue = LocalStorage.Get(DEBUG_LOG_KEY, false);

		return debugLogValue;
	}

	public static void SetDebugLogValue(bool debugLogValue)
	{
		LocalStorage.Set(DEBUG_LOG_KEY, debugLogValue, true);
	}
}
