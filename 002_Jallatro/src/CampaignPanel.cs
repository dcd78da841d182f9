/*
 * Builds a vertically scrolling campaign map. Populate stacks the configured background tiles plus
 * an end tile, growing the panel with each one. It then walks each tile's numbered anchors to
 * place locked, completed or current level buttons, numbered continuously across tiles. Positions
 * of clickable buttons feed a path curver, whose generated points become dots drawn behind the
 * buttons. Finally it scrolls to centre the next level, so tiles must exist before buttons, and
 * buttons before the path.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;
using Jallatro.Serialization;
using Parse;

public class CampaignPanel : MonoBehaviour {
	public GameObject CurrentButton;
	public GameObject LockedButton;
	public GameObject CompletedButton;
	public GameObject PathDot;
	
	public Text starCountText;
	public GameObject panel;
	
	/// <summary>
	/// 1-based number of the next level button, kept across tiles so numbering carries on from one
	/// tile to the next.
	/// </summary>
	private int m_nextLevelButtonIndex = 1;
	private string m_campaignName;
	private CampaignConfig m_campaignConfig;
	private List<GameObject> m_tiles = new List<GameObject>();
	private CampaignPathCurver m_pathCurver;
	/// <summary>
	/// Running y offset for the next tile, which grows by each placed tile's height.
	/// </summary>
	private float m_ySpawnPosition;
	
	public void Populate(string campaignName) {
		m_campaignName = campaignName;
		if (!string.IsNullOrEmpty(campaignName)) {
			m_pathCurver = new CampaignPathCurver();
			RefreshStarCounts();
			
			m_campaignConfig = CampaignHelper.instance.GetCampaignConfig(m_campaignName);
			
			for (int i = 0; i < m_campaignConfig.backgroundTilePrefabNameSequence.Count; i++) {
				string prefabName = m_campaignConfig.backgroundTilePrefabNameSequence[i];
				// On low-end devices every tile in the sequence is replaced by one low-quality
				// prefab, while the tile count stays the same.
				if (QualitySettingsUtil.IsLowEndDevice())
				{
					prefabName = "campaign_default_start_low_quality";
				}
				CreateTile(prefabName);
			}
			
			// The end tile's name is checked in PopulateTitle so its lack of anchors is not
			// logged.
			CreateTile(m_campaignName + "_end");
			
			PopulateTiles();
			CreatePathNodes();
			
			
			// Deactivate the the original buttons
			CurrentButton.SetActive(false);
			LockedButton.SetActive(false);
			CompletedButton.SetActive(false);
			PathDot.SetActive(false);
			
			ScrollToStartingPosition();
			Mask mask = GetComponent<Mask>();
			if (mask != null)
			{
				mask.enabled = true;
			}
		}
	}
	
	private void RefreshStarCounts() {

		if (starCountText) {
			int earnedStars = CampaignHelper.instance.GetTotalStarsEarned(m_campaignName);
			int unlockedStars = CampaignHelper.instance.GetTotalStarsUnlocked(m_campaignName);
			starCountText.text = earnedStars + " / " + unlockedStars;
		}
	}
	
	private void CreateTile(string prefabName) {
		
		GameObject prefab = (GameObject)UltraAssetManager.Load(prefabName, typeof(GameObject));
		
		GameObject tile = Jallatro.Utils.UIUtil.AddChild(panel, prefab , false);
		
		RectTransform panelRect = panel.GetComponent<RectTransform>();
		RectTransform tileRect = tile.GetComponent<RectTransform>();
		
		Vector3 anchorPos = tileRect.anchoredPosition;
		// Centres the tile horizontally at half the panel width.
		anchorPos.x = panelRect.sizeDelta.x / 2;
		
		anchorPos.y = m_ySpawnPosition;
		
		tileRect.anchoredPosition = anchorPos;
		
		// E.g. tiles of heights 800 and 600 land at y 0 and 800, and the next spawn is 1400.
		m_ySpawnPosition += (tileRect.sizeDelta.y);
		
		// The panel grows by each tile's height so the scroll area covers all tiles.
		panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, panelRect.sizeDelta.y + tileRect.rect.height);
		
		m_tiles.Add(tile);
		
	}
	
	private void PopulateTiles() {
		for (int i = 0; i < m_tiles.Count; i ++) {
			PopulateTitle(m_tiles[i]);	
		}
	}
	
	/// <summary>
	/// Looks for Anchor_1 to Anchor_15 on the tile and stops at the first missing anchor or once
	/// every campaign level is placed.
	/// </summary>
	private void PopulateTitle(GameObject tile) {
		int max = 15;
		int lastCompletedLevel = CampaignHelper.instance.GetLastLevelCompleted(m_campaignName);
		
		for (int i = 0; i < max; i++) {
			// Once all levels are placed, this and every later tile return immediately.
			if(m_nextLevelButtonIndex > m_campaignConfig.levelCount) return;
			
			int levelIndex = i + 1;
			Transform anchorTransform = TransformUtil.FindChild(tile.transform, "Anchor_" + levelIndex);
			if (anchorTransform == null) {
				if (i == 0 && tile.name != m_campaignName + "_end") {
					Debug.Log("Found no level anchors on campaign tile. These are index 1.");
				}
				break;
			}
			GameObject anchorGameObject = anchorTransform.gameObject;
			
			anchorGameObject.name = "CampaignLevel" + m_nextLevelButtonIndex;
			// Moves the anchor up two levels in the hierarchy, keeping its world position, and
			// CreatePathNodes and ScrollToStartingPosition later find CampaignLevelN as a direct
			// child of panel.
			anchorGameObject.transform.SetParent(anchorGameObject.transform.parent.parent,true);

			
			GameObject newButton;

			bool nextBattleButtonActive = true;
			
			bool showLevelBasedOnRequiredUserLevel = true;
			
			if(showLevelBasedOnRequiredUserLevel){
				int currentUserLevel = UserHelper.instance.GetLevel();
				int requiredLevel = 0;
				if(m_campaignConfig.requiredUserLevels != null && m_campaignConfig.requiredUserLevels.Length > 0){
					// sets level to last in list if beyond our reigon
					requiredLevel = m_nextLevelButtonIndex <= m_campaignConfig.requiredUserLevels.Length ? m_campaignConfig.requiredUserLevels[m_nextLevelButtonIndex-1] : m_campaignConfig.requiredUserLevels[m_campaignConfig.requiredUserLevels.Length-1];

				}
				// E.g. with last completed level 4, levels 1 to 4 are completed, 5 is current and
				// 6 and above are locked, as is any level whose user-level requirement is unmet.
				if(currentUserLevel < requiredLevel || m_nextLevelButtonIndex > lastCompletedLevel + 1){
					nextBattleButtonActive = false;
					newButton = Instantiate(LockedButton) as GameObject;
				}
				else if(m_nextLevelButtonIndex <= lastCompletedLevel){
					newButton = Instantiate(CompletedButton) as GameObject;	
					
					int starCount = CampaignHelper.instance.GetStarsEarnedOnLevel(m_campaignName, m_nextLevelButtonIndex) ;
					// Activates Star_1 up to Star_n for n earned stars, and missing star children
					// are skipped.
					for(int s = 0; s < starCount; s++){
						Transform starTransform = TransformUtil.FindChild(newButton.transform, "Star_" + (s + 1));
						if(starTransform != null){
							GameObject starGo = starTransform.gameObject;
							starGo.SetActive(true);
						}
					}
				}
				else{
					newButton = Instantiate(CurrentButton) as GameObject;
					
					// The pulsing ring is added only for users at level 10 or below.
					if(UserHelper.instance != null && UserHelper.instance.GetLevel() <= 10){
						GameObject circleThingy = newButton.FindChild("CircleThingy", false);

						if(circleThingy != null)
						{
							float time = 0.6f;

							Vector2 cTingySize = circleThingy.GetComponent<RectTransform>().sizeDelta;
							float originalSize = cTingySize.x;

							// Tweens the square size from 1.5 times the original down to the
							// original over 0.6 s, ping-ponging indefinitely.
							LeanTween.value(circleThingy, 1.5f * originalSize, originalSize, time).setOnUpdate ( (float tweenValue) =>
							{
								RectTransform btnRectTransform = circleThingy.GetComponent<RectTransform>();
								btnRectTransform.sizeDelta = new Vector2( tweenValue, tweenValue);
							}).setEase(LeanTweenType.easeOutQuad).setLoopType(LeanTweenType.pingPong);
						}
					}
				}
			}
			else{
				newButton = Instantiate(CompletedButton) as GameObject;
			}
			
			Transform labelTransform = TransformUtil.FindChild(newButton.transform, "LevelLabel");
			// Throws if the button prefab has no LevelLabel child with a Text.
			Text label = labelTransform.GetComponent<Text>();
			label.text = m_nextLevelButtonIndex.ToString();
			Jallatro.Utils.UIUtil.AttachChild(anchorGameObject, newButton, false);
			newButton.transform.localPosition = Vector3.zero;

			
			
			// Only completed and current buttons are clickable and become path nodes, so locked
			// levels are left off the path.
			if(nextBattleButtonActive){
				m_pathCurver.AddNode(anchorGameObject.transform.position);
				// Copied so each listener keeps its own level number instead of reading the field
				// after it has advanced.
				int levelIndexCloned = m_nextLevelButtonIndex;
				newButton.GetComponent<Button>().onClick.AddListener(() => DisplayBattleSelectDialog(levelIndexCloned));
			}
			// Moves the anchor last among its siblings so its button draws above the tiles.
			anchorGameObject.transform.SetAsLastSibling();
			m_nextLevelButtonIndex ++;
		}
		
	}
	
	void CreatePathNodes() {
		
		// Dots are inserted at CampaignLevel1's sibling index so they draw behind the level
		// buttons, and this throws if that level does not exist.
		int index = panel.transform.Find("CampaignLevel1").gameObject.transform.GetSiblingIndex();
		
		List<Vector3> sequence = m_pathCurver.GeneratePath(5);
		for (int i = 0; i < sequence.Count; i++) {
			GameObject dot = Jallatro.Utils.UIUtil.AddChild(panel, PathDot, false);
			dot.transform.SetSiblingIndex(index);
			dot.name = "pathDot" + i;
			dot.transform.position = sequence[i];
			LayoutElement elem = GameObjectUtil.GetOrCreateComponent<LayoutElement>(dot);
			// Keeps any layout group from repositioning the dots placed by world position.
			elem.ignoreLayout = true;
		}
		
	}
	
	void ScrollToStartingPosition(){
		// Targets the level after the last completed one, i.e. the current level.
		int lastCompleteLevel = CampaignHelper.instance.GetLastLevelCompleted(m_campaignName) + 1;
		
		Transform levelTransform = panel.transform.Find("CampaignLevel" + lastCompleteLevel);
		
		// Steps down to the nearest level that exists, e.g. with 20 levels all done, 21 is missing
		// so 20 is used.
		while(levelTransform == null && lastCompleteLevel >= 0){
			lastCompleteLevel--;
			levelTransform = panel.transform.Find("CampaignLevel" + lastCompleteLevel);
		}
		
		
		if(levelTransform == null){
			return;
		}
		
		GameObject level = levelTransform.gameObject;
		
	
		GameObject viewport = panel.transform.parent.gameObject;
		Vector2 viewSize = viewport.GetComponent<RectTransform>().sizeDelta;
		
		float currentYPosition = level.GetComponent<RectTransform>().anchoredPosition.y;
		
		// Offsets by half the viewport height to centre the level, e.g. level y 2000 and viewport
		// 1000 give a panel y of -1500.
		float dragPosition =currentYPosition - (viewSize.y / 2);

		Vector3 panelAnchor = panel.GetComponent<RectTransform>().anchoredPosition;
		panelAnchor.y = -dragPosition;
		
		panel.GetComponent<RectTransform>().anchoredPosition = panelAnchor;

	}
	
	void DisplayBattleSelectDialog(int level) {
		BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
		dialog.PopulateCampaignLevelForNextDifficulty(m_campaignName, level);
	}
	
}
