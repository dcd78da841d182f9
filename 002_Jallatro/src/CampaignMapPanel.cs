using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Config;

public class CampaignMapPanel : MonoBehaviour
{
	public RectTransform rectTransform;

	public string campaignName { get; private set; }
	public CampaignConfig campaignConfig { get; private set; }

	// Private Global Variables
	private int m_nextLevelButtonIndex;
	private float m_ySpawnPosition;
	private bool m_hasBaseHeight;
	private float m_baseHeight;

	private List<GameObject> m_tiles;

	public void Populate(string campaignName)
	{
		this.campaignName = campaignName;

		if (gameObject != null)
		{
			GameObjectUtil.DestroyChildren(gameObject);
		}

		m_nextLevelButtonIndex = 1;
		m_ySpawnPosition = 0;

		// Restore the panel height it had before any tiles were added
		if (!m_hasBaseHeight)
		{
			m_baseHeight = rectTransform.sizeDelta.y;
			m_hasBaseHeight = true;
		}
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, m_baseHeight);

		m_tiles = new List<GameObject>();
		if (!string.IsNullOrEmpty(campaignName))
		{
			campaignConfig = CampaignHelper.instance.GetCampaignConfig(campaignName);

			if (campaignConfig != null)
			{
				Load();
			}
		}
	}

	private void Load()
	{
		bool instantiateLater = true;

		// Get the amount of tiles that will be loaded
		int tileCount = campaignConfig.backgroundTilePrefabNameSequence.Count;

		// No need to instantiate the later tiles if FTUE is active
		// Pretty confusing, I know, huh?
		if (MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive())
		{
			tileCount = 1;
			instantiateLater = false;
		}

		#region instantiating all the required tiles
		// Loop through the list and place each tile, this will be the order for the tiles
		for (int i = 0; i < tileCount; i++)
		{
			// Note: loading from Resources is now in our UltraAssetManager
			string tilePrefabName = campaignConfig.backgroundTilePrefabNameSequence[i];
			CreateTile(tilePrefabName);
		}
		#endregion

		// Adding the default_end
		if (campaignName != "campaign_default")
		{
			Debug.Log("KORU: There's some work to do, possibly, on making sure the 'end' tile is better added for new campaigns");
		}
		CreateTile("campaign_default_end");

		#region populate all the tiles
		// Loop through the tiles list and populate them
		for (int i = 0; i < m_tiles.Count; i++)
		{
			PopulateTile(m_tiles[i], instantiateLater);
		}
		#endregion

		Mask mask = GetComponent<Mask>();
		if (mask != null)
		{
			mask.enabled = true;
		}

		// This will automatically scroll the panel in a way that the
		// last campaigns that the player has finish (unlocked) will
		// appear in the center of the phone
		StartCoroutine(SetToStartingPosition());
	}

	private void CreateTile(string prefabName)
	{
		GameObject tilePrefab = UltraAssetManager.Load(prefabName, typeof(GameObject)) as GameObject;
		GameObject tileInstantiated = UIUtil.AddChild(gameObject, tilePrefab);
		RectTransform tileRectTransform = tileInstantiated.GetComponent<RectTransform>();

		//position of the tile according to the total Height
		Vector3 pos = tileRectTransform.anchoredPosition;

		// Position it
		pos.x = rectTransform.sizeDelta.x / 2;
		pos.y = m_ySpawnPosition;
		tileRectTransform.anchoredPosition = pos;

		//add the height to the ySpawnPosition for next iteration
		m_ySpawnPosition += tileRectTransform.sizeDelta.y;

		// Grow the panel by the height of the new tile
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y + tileRectTransform.rect.height);

		//the tile to the list
		m_tiles.Add(tileInstantiated);
	}

	private void PopulateTile(GameObject tile, bool instantiateLater)
	{
		// Each tile holds up to 15 level anchors
		int anchorCount = 15;
		int lastCompletedLevel = CampaignHelper.instance.GetLastLevelCompleted(campaignName);

		// Spawn buttons for the levels
		for (int i = 0; i < anchorCount; i++)
		{
			if (m_nextLevelButtonIndex > campaignConfig.levelCount)
			{
				return;
			}

			int anchorIndex = i + 1;
			Transform anchorTransform = TransformUtil.FindChild(tile.transform, "Anchor_" + anchorIndex);
			
			// No more anchors (checking for index 0 to log some awful state on bad configured tiles)
			if (anchorTransform == null)
			{
				if (i == 0 && tile.name != campaignName + "_end" && tile.name != campaignName + "_end(Clone)")
				{
					Debug.Log("Found no level anchors on campaign tile (" + tile.name + "). These are index 1.");
				}
				break;
			}

			GameObject anchorGameObject = anchorTransform.gameObject;
			CampaignNodeCreator campaignGraphic = anchorGameObject.GetComponent<CampaignNodeCreator>();
			campaignGraphic.levelIndex = m_nextLevelButtonIndex;
			anchorGameObject.name = "CampaignLevel" + m_nextLevelButtonIndex;

			bool nodeAvailable = true;

			// Is this level locked?
			bool userLockingIsEnabled = true;
			if (userLockingIsEnabled)
			{
				// Confirm this by checking for user level required and if not checking for progress made
				int level = UserHelper.instance.GetLevel();
				int requiredUserLevel = 0;

				if (campaignConfig.requiredUserLevels != null && campaignConfig.requiredUserLevels.Length > 0) {
					requiredUserLevel = m_nextLevelButtonIndex <= campaignConfig.requiredUserLevels.Length ? campaignConfig.requiredUserLevels[m_nextLevelButtonIndex - 1] : campaignConfig.requiredUserLevels[campaignConfig.requiredUserLevels.Length - 1];
				}

				bool isLocked = level < requiredUserLevel || m_nextLevelButtonIndex > lastCompletedLevel + 1;
				if (isLocked)
				{
					nodeAvailable = false;

					campaignGraphic.state = CampaignNodeCreator.CampaignNodeState.Locked;
				}
				else if (m_nextLevelButtonIndex <= lastCompletedLevel)
				{
					campaignGraphic.state = CampaignNodeCreator.CampaignNodeState.Completed;
					campaignGraphic.starCount = CampaignHelper.instance.GetStarsEarnedOnLevel(campaignName, m_nextLevelButtonIndex);
				}
				else
				{
					campaignGraphic.state = CampaignNodeCreator.CampaignNodeState.Current;
				}
			}
			else
			{
				campaignGraphic.state = CampaignNodeCreator.CampaignNodeState.Completed;
			}

			// Chest status?
			if (campaignConfig.mapChestIcons != null && campaignConfig.mapChestIcons.ContainsKey(m_nextLevelButtonIndex) && CampaignHelper.instance.GetStarsEarnedOnLevel(campaignName, m_nextLevelButtonIndex) == 0)
			{
				campaignGraphic.showChestIcon = true;
			}

			campaignGraphic.createOnStart = !instantiateLater;

			if (nodeAvailable)
			{
				int levelIndex = m_nextLevelButtonIndex;
				campaignGraphic.clickAction = () =>
				{
					DisplayBattleSelectDialog(levelIndex);
				};
			}

			// This will help calculate how many tiles to spawn
			m_nextLevelButtonIndex++;
		}
	}

	private IEnumerator SetToStartingPosition()
	{
		//wait for buttons to spawn
		yield return new WaitForEndOfFrame();

		int indexToCheck = CampaignHelper.instance.GetLastLevelCompleted(campaignName) + 1;
		
		Transform startingPositionTransform = TransformUtil.FindInChildren(transform, "CampaignLevel" + indexToCheck);
		while (startingPositionTransform == null && indexToCheck >= 0)
		{
			indexToCheck--;
			startingPositionTransform = TransformUtil.FindInChildren(transform, "CampaignLevel" + indexToCheck);
		}
		if (startingPositionTransform == null)
		{
			Debug.LogWarning("Starting position was not found");
		}
		else
		{
			GameObject startingPositionNode = startingPositionTransform.gameObject;
			float scrollRectHeight = transform.parent.GetComponent<RectTransform>().rect.height;
			float panelRectHeight = rectTransform.sizeDelta.y;
			float anchoredStartingPositionY = startingPositionNode.GetComponent<RectTransform>().anchoredPosition.y;
			float parentAnchoredY = startingPositionNode.transform.parent.GetComponent<RectTransform>().anchoredPosition.y;
			float combinedY = anchoredStartingPositionY + parentAnchoredY;

			ScrollRect panelScrollRect = transform.parent.GetComponent<ScrollRect>();
			if (panelScrollRect != null)
			{
				float verticalNormalizedPosition = (combinedY - scrollRectHeight / 2) / (panelRectHeight - scrollRectHeight);
				verticalNormalizedPosition = Mathf.Clamp(verticalNormalizedPosition, 0, 1);
				panelScrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
			}
		}
	}

	private void DisplayBattleSelectDialog(int level)
	{
		BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>(true);
		if (dialog != null)
		{
			int starsForLevel = CampaignHelper.instance.GetStarsEarnedOnLevel(campaignName, level);
			int starsMax = starsForLevel + 1;
			dialog.PopulateDefaultCampaignLevel(campaignName, level, starsMax);
		}
	}
}
