/*
 * Returns the application ID for the Parse backend through one shared instance: "localdev" when
 * the config selects a local server, otherwise the ApplicationID under the configured
 * environment's Parse section, or null when no environment is set.
 */
using UnityEngine;

public class ApplicationIdStrategy {
	private static readonly ApplicationIdStrategy _instance = new ApplicationIdStrategy();
	public static ApplicationIdStrategy instance
	{
		get { return _instance; }
	}

	public string GetId() {
		if (ConfigManager.GetInstance ().useLocalServer) {
			return "localdev";
		} else {
			string environment = (string)ConfigManager.GetInstance ()["Parse"]["Environment"];
			if (!string.IsNullOrEmpty (environment)) {
				return (string)ConfigManager.GetInstance ()["Parse"][environment]["ApplicationID"];
			}
		}
		return null;
	}
}
