/*
 * Provides game configuration as JSON, loaded from a bundled text asset when the shared instance
 * is first created. Key lookups go through the indexer. A value in OverrideConfig wins first. Once
 * ParseInitialized is set, a remote Parse config value stored under "config_" plus the key is
 * converted to JSON and written into Config. Otherwise the bundled value is returned.
 */
using UnityEngine;
using Parse;
using SimpleJSON;

public class ConfigManager 
{
	private static readonly ConfigManager m_instance = new ConfigManager();
	public JSONNode Config;
	public JSONNode OverrideConfig;
	public bool ParseInitialized = false;

	private ConfigManager () 
	{
		// A missing asset only logs an error and leaves Config null, so initialized reports false.
		TextAsset text = MonoBehaviourSingleton<UltraAssetManager>.instance.GetResource("data/config/config") as TextAsset;
		if (text)
		{
			Config = JSON.Parse(text.text);
		}
		else
		{
			Debug.LogError("Fatal: Config missing. The game should will not run.");
		}
	}

	public void UpdateConfig()
	{
		TextAsset text = UltraAssetManager.Load("data/config/config") as TextAsset;
		Config = JSON.Parse(text.text);
	}

	public bool initialized { get { return Config != null; } }

	public JSONNode this [string str]{
		get {
			if(OverrideConfig != null && OverrideConfig[str] != null)
			{
				return OverrideConfig[str];
			}
			if(ParseInitialized)
			{
				object currentValue = null;
		    	// The remote value is written back into Config, so it keeps applying even if later
		    	// Parse lookups find nothing.
		    	ParseConfig.CurrentConfig.TryGetValue ("config_" + str, out currentValue);
		    	if(currentValue!=null)
		    	{
		    		JSONNode overrideConfig = GetOverrideNode(currentValue);
		    		
		    		if(overrideConfig!=null)
		    		{
		    			Config[str] = overrideConfig;
		    		}
		    	}
			}
			
			return Config[str];
		}
	}

	/// <summary>
	/// Primitive values are wrapped directly. Anything else, such as a dictionary or list, is
	/// serialized with Newtonsoft.Json and then reparsed into a JSON node.
	/// </summary>
	public JSONNode GetOverrideNode(object configValue)
	{
		JSONNode parameterizedConfig = null;

    	if(configValue is int)
    	{
    		parameterizedConfig = new JSONData((int)configValue);
    	}
    	else if(configValue is float)
    	{
    		parameterizedConfig = new JSONData((float)configValue);
    	}
    	else if(configValue is double)
    	{
    		parameterizedConfig = new JSONData((double)configValue);
    	}
    	else if(configValue is string)
    	{
    		parameterizedConfig = new JSONData((string)configValue);
    	}
    	else if(configValue is bool)
    	{
    		parameterizedConfig = new JSONData((bool)configValue);
    	}
		else
		{
			parameterizedConfig = JSONNode.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(configValue));
		}

		return parameterizedConfig;
	}

	/// <summary>
	/// Both flags are false unless the key exists and reads as a JSON true; any override or remote
	/// value takes part in the lookup.
	/// </summary>
	public bool developmentMode {
		get {
			if(this["DevelopmentMode"] != null && this["DevelopmentMode"].AsBool)
			{
				return true;
			}
			return false;
		}
	}

	public bool useLocalServer {
		get {
			if(this["UseLocalServer"] != null && this["UseLocalServer"].AsBool)
			{
				return true;
			}
			return false;
		}
	}

	public static ConfigManager GetInstance()
	{
		return m_instance;
	}
}
