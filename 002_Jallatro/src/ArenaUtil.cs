/*
 * Loads a config text asset by path and deserializes its items into an ItemModelList, logging an
 * error and returning null when the asset is missing.
 */
using Jallatro.Utils;
using Jallatro.Data.Idle;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using UnityEngine;

public class ArenaUtil
{

	public static ItemModelList GetArenaCity(string configPath)
	{
		Jallatro.Data.Models.ItemModelList arena = null;
		TextAsset asset = UltraAssetManager.LoadConfig(configPath);
		if (asset != null)
		{
			arena = new ItemModelList(ItemUtil.DeserializeItemModels(asset.text));
		}
		else
		{
			Debug.LogError("Arena not found " + configPath);

		}
		return arena;
	}
}
