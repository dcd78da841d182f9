/*
 * Builds a map theme from a named entry in the game's "themes" config, then answers lookups from
 * level-building code. CreateFromConfig is the only code that fills the private tile, road and
 * replacement fields. It sets up a town tile set, wraps it in a wall decorator, may add a terrain
 * decorator, and fills weighted road sets. It also swaps scene lighting when a prefab path is
 * given, and sets the global ambient intensity. Callers then translate plot paths, choose ground
 * and road prefabs, and pass spawned objects to OnInstantiateGameObject.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Utils;

public class EnvironmentTheme
{
	public const string CityTheme = "city_theme";
	public const string ForestTheme = "forest_theme";
	public const string RockTheme = "rock_theme";
	public const string OpenRockTheme = "open_rock_theme";
	public const string DungeonTheme = "dungeon_theme";

	private const string themePrefix = "Grid";
	
	private string m_groundTileCorner;
	private string m_groundTileEdge;
	private string m_groundTileSingle;
	private string m_groundTileCenter;
	private bool m_clearsOpenArea;

	private Color m_cameraBackgroundColor;

	private Dictionary<string, string> m_plotReplacements;
	public Dictionary<string, string> minionReplacements;

	public bool usesTerrainDecorator;
	
	private Dictionary<string, List<string>> m_attachments;
	private List<string> m_textureOverrides;
	
	/// <summary>
	/// Created at declaration so CreateFromConfig can add items straight away; each set is shared
	/// by every roll of its road type.
	/// </summary>
	private WeightedRandomSet<string> m_cornerRoadPrefabs = new WeightedRandomSet<string>();
	private WeightedRandomSet<string> m_straightRoadPrefabs = new WeightedRandomSet<string>();
	private WeightedRandomSet<string> m_endRoadPrefabs = new WeightedRandomSet<string>();
	
	public string fencePrefab = "RoadSeperatingFence";

	/// <summary>
	/// Defaults to 4 but always overwritten from the config in CreateFromConfig.
	/// </summary>
	public int fillX = 4;
	public int fillZ = 4;

	private GridDecorator m_wallDecorator;
	private GridDecorator m_terrainDecorator;
	
	public enum GroundTileType
	{
		Single,
		Corner,
		Edge,
		Center
	}

	public static EnvironmentTheme Create(string theme)
	{
		return CreateFromConfig(theme);
	}

	private static EnvironmentTheme CreateFromConfig(string configName)
	{
		EnvironmentThemeConfig config = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<EnvironmentThemeConfig>("themes", configName);
		EnvironmentTheme theme = new EnvironmentTheme();

		TownTileSet tileSet = new TownTileSet();
		tileSet.TileSetName = config.tileSetName;

		theme.m_wallDecorator = new GridDecorator();
		// The decorator keeps this same tileSet object, so the catch-all flags, Init and brushes
		// set below still reach it.
		theme.m_wallDecorator.Initialize(tileSet);

		theme.usesTerrainDecorator = config.usesTerrainDecorator;
		if (theme.usesTerrainDecorator)
		{
			tileSet.useWildernessCatchall = false;
			theme.m_terrainDecorator = new GridDecorator();
			theme.m_terrainDecorator.Initialize(new TerrainTileSet());
		}
		else
		{
			tileSet.useWildernessCatchall = true;
		}

		theme.m_clearsOpenArea = config.clearsOpenArea;
		// Takes priority over the terrain branch: with clearsOpenArea true, wilderness catch-all
		// is off and open catch-all on, whatever usesTerrainDecorator says.
		if (theme.m_clearsOpenArea)
		{
			tileSet.useWildernessCatchall = false;
			tileSet.useOpenCatchall = true;
		}

		// Flags must be set before Init, and brush additions come after it, each with weight 1.
		tileSet.Init();

		if (config.brushAdditions != null)
		{
			foreach (KeyValuePair<string, string> brush in config.brushAdditions)
			{
				tileSet.AddBrush(brush.Key, brush.Value, 1f);
			}
		}

		theme.m_cornerRoadPrefabs.AddItems(config.cornerRoadPrefabs.ToArray());
		theme.m_straightRoadPrefabs.AddItems(config.straightRoadPrefabs.ToArray());
		theme.m_endRoadPrefabs.AddItems(config.endRoadPrefabs.ToArray());

		theme.m_groundTileCorner = config.groundTileCorner;
		theme.m_groundTileEdge = config.groundTileEdge;
		theme.m_groundTileSingle = config.groundTileSingle;
		theme.m_groundTileCenter = config.groundTileCenter;

		// Assigns the config's own collections by reference, so later changes to either side are
		// seen by both.
		theme.m_plotReplacements = config.plotReplacements;
		theme.fillX = config.fillX;
		theme.fillZ = config.fillZ;
		theme.minionReplacements = config.minionReplacements;

		// A null config value keeps the "RoadSeperatingFence" default.
		if (config.fencePrefab != null)
		{
			theme.fencePrefab = config.fencePrefab;
		}

		if (config.lightingPrefabPath != null)
		{
			GameObject lighting = GameObjectUtil.InstantiateGameObject(config.lightingPrefabPath);
			if (lighting != null)
			{
				// The old lighting object is removed only if the new lighting prefab was
				// instantiated.
				GameObject lightingScene = GameObject.Find("LightingScene");
				if (lightingScene)
				{
					UnityEngine.Object.Destroy(lightingScene);
				}
				else
				{
					Debug.LogWarning("Couldn't find LightingScene in scene to replace. Might be fine?");
				}
			}
		}

		// Writes a global render setting, so it affects the whole scene and not just this theme
		// object.
		RenderSettings.ambientIntensity = config.ambientIntensity;
		theme.m_cameraBackgroundColor = ColorUtil.HexToColor(config.cameraBackgroundColor);
		theme.m_textureOverrides = config.textureOverrides;
		theme.m_attachments = config.attachments;

		return theme;
	}
	
	public bool clearsOpenArea
	{
		get { return m_clearsOpenArea; }
	}

	public Dictionary<string, List<string>> attachments
	{
		get { return m_attachments; }
	}

	public List<string> textureOverrides
	{
		get { return m_textureOverrides; }
	}
	
	public GridDecorator wallDecorator
	{
		get { return m_wallDecorator; }
	}

	public GridDecorator terrainDecorator
	{
		get { return m_terrainDecorator; }
	}

	public Color cameraBackgroundColor
	{
		get { return m_cameraBackgroundColor; }
	}

	public string ConvertPlotPrefabPath(string prefabString)
	{
		// Any path without a mapping, or with no mapping table at all, is returned unchanged.
		if (m_plotReplacements != null && m_plotReplacements.ContainsKey(prefabString))
		{
			return m_plotReplacements[prefabString];
		}

		return prefabString;
	}

	public string PickGroundPrefabPath(GroundTileType groundTileType)
	{
		string tile = string.Empty;

		switch (groundTileType)
		{
		case GroundTileType.Corner:
			tile = m_groundTileCorner;
			break;
		case GroundTileType.Edge:
			tile = m_groundTileEdge;
			break;
		case GroundTileType.Center:
			tile = m_groundTileCenter;
			break;
		// Single and any unlisted enum value both fall through to the single-tile prefab.
		default:
			tile = m_groundTileSingle;
			break;
		}

		return tile;
	}

	public string PickRandomRoadPrefabPath(RoadManager.RoadTileType tileType, int seed)
	{
		WeightedRandomSet<string> toUse = null;

		switch (tileType)
		{
		case RoadManager.RoadTileType.Corner:
			toUse = m_cornerRoadPrefabs;
			break;
		case RoadManager.RoadTileType.End:
			toUse = m_endRoadPrefabs;
			break;
		// Any type other than Corner or End, including straight pieces, rolls from the straight
		// set.
		default:
			toUse = m_straightRoadPrefabs;
			break;
		}

		// Replaces the shared set's generator with one seeded from the argument before rolling.
		toUse.random = new System.Random(seed);
		return toUse.RollItem();
	}

	public void OnInstantiateGameObject(GameObject go)
	{
		// Matching uses the object's exact current name as the key.
		if (attachments != null && attachments.ContainsKey(go.name))
		{
			List<string> attachmentList = attachments[go.name];
			if (attachmentList != null)
			{
				foreach (string path in attachmentList)
				{
					GameObject attachment = UltraAssetManager.Instantiate(path);
					if (attachment != null)
					{
						// Each attachment becomes a child placed at the parent's origin with zero
						// local rotation.
						attachment.transform.parent = go.transform;
						attachment.transform.localPosition = Vector3.zero;
						attachment.transform.localEulerAngles = Vector3.zero;
					}
				}
			}
		}

		if (textureOverrides != null)
		{
			// Every override in the list is applied to every object passed in, not just matching
			// names.
			foreach (var p in textureOverrides)
			{
				MonoBehaviourSingleton<MaterialManager>.instance.OverrideSharedMaterialTexture(go, p);
			}
		}
	}
}
