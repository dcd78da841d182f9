/*
 * Copies one environment-specific JSON config from the project settings folder over the single
 * runtime config file under Resources, with both paths built from the current working directory.
 */
using System;
using System.IO;

public class ClientBuildUtil
{
	/*
	 * File copying method for build scripts.
	 */
	public static void CopyConfig(ClientConfigType config)
	{
		string type = config.ToString().ToLower();
		// Developer configs are keyed by the logged-in user's name instead of the enum name.
		if(config == ClientConfigType.Developer) type = Environment.UserName;

		// Example: Staging becomes "staging", so the source is
		// Assets/ProjectSettings/Game/config.staging.json.
		string srcPath = GetProjectGameConfigsDirectory() + "/config." + type + ".json";
		ValidateJsonFile(srcPath);
		// Overwrite is enabled, so each call replaces the existing config.json.
		File.Copy(srcPath, configFileLocation, true);
	}

	private static void ValidateJsonFile (string configFile)
	{
	}

	/*
	 * Build & path helpers.
	 */
	public static string GetGameConfigDirectory()
	{
		return Directory.GetCurrentDirectory() + "/Assets/Resources/data/config";
	}

	public static string GetProjectGameConfigsDirectory()
	{
		return Directory.GetCurrentDirectory() + "/Assets/ProjectSettings/Game";
	}

	public static string configFileLocation
	{
		get { return GetGameConfigDirectory() + "/config.json"; }
	}

	public enum ClientConfigType {
		None,
		Demo,
		Kongregate,
		Staging,
		IAP,
		Auto,

		// custom configs
		FeatureOne,
		Developer,
	}
}
