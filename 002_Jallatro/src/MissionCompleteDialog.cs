/*
 * Shows the results of a finished battle from UserManager's battle manifest and sends the player
 * onward. Start fills the unit grids and the resource grid, starts the FTUE coroutine and hides
 * the main camera; with no manifest it loads the city straight away. Update waits for a mouse
 * release. On a victory with loot it stacks the reveal-flow dialog once and closes after that
 * dialog is gone; otherwise it closes at once. CloseDialog runs at most once, and either starts
 * the next FTUE campaign battle, or queues the attack-dialog idle action and then loads the city
 * or just closes.
 */
using Jallatro;
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Jallatro.Constants;

/* MissionCompleteDialog CLASS DESCRIPTION
// Shows the results of a finished battle: experience gained by the units, collected resources and loot.
*/
//----------------------------------------------------------------------------------------------------------------
public class MissionCompleteDialog : BaseDialog
{
	public GridLayoutGroup unitGrid;
	public GameObject unitGridItemPrefab;
	public GridLayoutGroup resourceGrid;
	public GameObject resourceGridItemPrefab;
	public GridLayoutGroup brawlTeamGrid;
	public GameObject brawlTeamContainer;
	/// <summary>
	/// teamGridLayouts and teamHeaderTexts are matched to arena waves by index; a wave beyond
	/// either list's length is left out of that list.
	/// </summary>
	public List<GridLayoutGroup> teamGridLayouts;
	public List<Text> teamHeaderTexts;
	public RectTransform teams;
	public Text bannerText;
	public Text chestText;
	public Text continueText;

	/// <summary>
	/// When false, CloseDialog closes the dialog instead of loading the city scene. It is hidden
	/// from the Inspector, so it is set from code.
	/// </summary>
	[HideInInspector]
	public bool loadCityOnClose = true;

	/// <summary>
	/// Set after the first tap on a victory, so the reveal flow is opened, or the close path taken,
	/// only once.
	/// </summary>
	private bool m_equipmentRevealed = false;

	/// <summary>
	/// m_revealFlowActive tracks whether the stacked reveal dialog still exists, and
	/// m_revealFlowOpened records that it was ever opened. Together they let Update close this
	/// dialog once the reveal dialog has been destroyed.
	/// </summary>
	private RevealFlowStartDialog m_revealFlowDialog;
	private bool m_revealFlowActive = false;
	private bool m_revealFlowOpened = false;
	/// <summary>
	/// Read by CloseDialog so its work runs only once.
	/// </summary>
	private bool m_dialogClosed = false;

	//----------------------------------------------------------------------------------------------------------------
	public override string GetDefaultTitleText()
	{
		// The title stays empty; the banner text set in Start takes its place.
		return string.Empty;
	}

	//----------------------------------------------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();

		bannerText.text = LocalizationHelper.Instance.GetPrefixedText("VictoryDialog", "DialogTitle_");
		continueText.text = UIUtil.GetContinueText();

		// The coroutine waits for user metadata on its own, so it can start before the manifest
		// check.
		StartCoroutine(StartMissionCompleteFTUE());

		if(UserManager.instance.battleManifest != null)
		{
			Initialize(UserManager.instance.battleManifest);
		}
		else
		{
			// Without a manifest there is nothing to show, so the city scene is loaded directly.
			UltraLoadManager.LoadLevel("user_city");
		}

		// Need to hide whatever is the main camera just in case we are returning back from a battle.
		Camera mainCamera = CameraUtil.GetMainCamera();
		Camera uiCamera = CameraUtil.GetUICamera();
		// The main camera is disabled only when a UI camera also exists, so the UI still has a
		// camera rendering it.
		if(mainCamera != null && uiCamera != null)
		{
			mainCamera.enabled = false;
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	void Update()
	{
		// Any release of mouse button 0 counts as the continue tap, and an active FTUE message
		// takes it first.
		if(Input.GetMouseButtonUp(0))
		{
			if (FTUEManager.instance.IsAnyFTUEActive() && FTUEManager.instance.ftueMessageDisplay != null)
			{
				FTUEManager.instance.ftueMessageDisplay.OnSimpleTap(null);
			}
			else
			{
				BattleManifest manifest = UserManager.instance.battleManifest;
				if (manifest != null && manifest.isVictory && !m_equipmentRevealed)
				{
					// A victory with loot opens the reveal flow instead of closing, and a victory
					// without loot closes right away. Either way m_equipmentRevealed stops later
					// taps from repeating this step.
					if(manifest.collectedLoots.Count > 0)
					{
						m_revealFlowDialog = DialogManager.instance.StackDialog<RevealFlowStartDialog>();

						if (manifest.isCampaignBattle)
						{
							// Campaign events join name and level with an underscore; for example,
							// campaign "campaign_default" at level 3 gives "campaign_default_3".
							string eventName = manifest.campaignName + "_" + manifest.campaignLevel;
							m_revealFlowDialog.RegisterTracking("PVE Battle", eventName);
						}
						else if (manifest.isPVPBattle)
						{
							string eventName = PVPHelper.instance.GetTier().ToString();
							m_revealFlowDialog.RegisterTracking("PVP Battle", eventName);
						}
						else 
						{
							m_revealFlowDialog.RegisterTracking("Unknown Battle");
						}

						m_revealFlowDialog.waitForBattleResults = true;
						m_revealFlowActive = true;
						m_revealFlowOpened = true;
					}
					else
					{
						CloseDialog();
					}
					m_equipmentRevealed = true;

				}
				else if (manifest == null || !manifest.isVictory)
				{
					// A defeat or a missing manifest closes on the first tap; a victory after the
					// reveal step falls through and does nothing here.
					CloseDialog();
				}
			}
		}

		// Check if reveal flow is active but then the reveal flow closed.
		if (m_revealFlowDialog == null)
		{
			// Unity's overloaded == makes a destroyed dialog compare equal to null, so this also
			// fires after the reveal dialog closes itself.
			m_revealFlowActive = false;
		}

		if (m_revealFlowOpened && !m_revealFlowActive)
		{
			// This runs every frame once the reveal flow has ended, and CloseDialog's guard makes
			// the repeated calls return at once.
			CloseDialog();
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private void Initialize(BattleManifest manifest)
	{
		int lootsCount = manifest.collectedLoots.Count;

		// The chest count is shown only for victories with at least one loot; otherwise the text
		// is blanked.
		chestText.text = (manifest.isVictory && lootsCount > 0) ? lootsCount.ToString() : string.Empty;

		ShowCharacterGains(manifest);
		ShowResourceGains(manifest);
	}

	//----------------------------------------------------------------------------------------------------------------
	private void ShowCharacterGains(BattleManifest manifest)
	{
		if (unitGrid != null && unitGridItemPrefab != null)
		{
			// Every unit card gets the same manifest-wide XP value.
			int xpGain = manifest.unitXPGained;

			// All three layouts are hidden first, so only the one matching the battle type ends up
			// visible.
			unitGrid.gameObject.SetActive(false);
			teams.gameObject.SetActive(false);
			if(brawlTeamContainer)
				brawlTeamContainer.SetActive(false);

			if(manifest.isArenaBattle)
			{
				teams.gameObject.SetActive(true);

				// The waves come from ArenaHelper for the attacker. Manifest data is used only to
				// find each unit's cloned model and whether it was defeated.
				List<List<UnitItemModel>> waves = ArenaHelper.instance.GetWaves(ArenaContext.Attacker);
				if(waves != null)
				{
					for(int i=0; i<waves.Count; i++)
					{
						if(i<teamHeaderTexts.Count)
						{
							Text header = teamHeaderTexts[i];
							if(header)
							{
								// Headers count from one, so wave index 0 shows waveNumber 1.
								header.text = LocalizationHelper.Instance.GetText("ArenaWave", new Dictionary<string, string>{{"waveNumber", (i+1).ToString()}});
							}
						}

						if(i<teamGridLayouts.Count)
						{
							GridLayoutGroup grid = teamGridLayouts[i];
							if(grid)
							{
								GameObjectUtil.DestroyChildren(grid.gameObject);
								if(unitGridItemPrefab)
								{
									List<UnitItemModel> wave = waves[i];
									if(wave != null)
									{
										foreach(UnitItemModel unitItem in wave)
										{
											if(unitItem != null)
											{
												// Each wave unit is matched to a cloned squad unit
												// by objectId and the clone is drawn. A wave unit
												// with no clone gets no card, and break stops after
												// the first match.
												foreach(UnitItemModel clonedModel in manifest.clonedSquadUnits)
												{
													if(clonedModel != null && clonedModel.objectId == unitItem.objectId)
													{
														GameObject objectItem = UIUtil.AddChild(grid.gameObject, unitGridItemPrefab);
														CharacterSummaryGridItem item = objectItem.GetComponent<CharacterSummaryGridItem>();
														if(item)
														{
															item.Populate(clonedModel, xpGain, true);

															if(item.defeatedDecal)
															{
																// The defeated decal shows when unitsKilled contains
																// the wave unit's objectId.
																item.defeatedDecal.gameObject.SetActive(manifest.unitsKilled.Contains(unitItem.objectId));
															}
														}
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else if(manifest.isBrawlBattle)
			{
				if(brawlTeamContainer)
					brawlTeamContainer.SetActive(true);
				
				brawlTeamGrid.gameObject.SetActive(true);
				// Brawl cards are drawn for the cloned squad units in manifest order.
				foreach (UnitItemModel clonedModel in manifest.clonedSquadUnits)
				{
					GameObject objectItem = UIUtil.AddChild(brawlTeamGrid.gameObject, unitGridItemPrefab);
					CharacterSummaryGridItem item = objectItem.GetComponent<CharacterSummaryGridItem>();
					if (item != null)
					{
						item.Populate(clonedModel, xpGain, true);
					}
				}
			}
			else
			{
				unitGrid.gameObject.SetActive(true);
				foreach (UnitItemModel clonedModel in manifest.clonedSquadUnits)
				{
					if (clonedModel != null) // Leftover UFO enemy base death from SR: 34064.
					{
						GameObject objectItem = UIUtil.AddChild(unitGrid.gameObject, unitGridItemPrefab);
						CharacterSummaryGridItem item = objectItem.GetComponent<CharacterSummaryGridItem>();
						if (item != null)
						{
							item.Populate(clonedModel, xpGain, true);
						}
					}
				}
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private void ShowResourceGains(BattleManifest manifest)
	{
		if (resourceGrid != null)
		{
			// The grid is cleared first, so repeated calls don't stack rows.
			GameObjectUtil.DestroyChildren(resourceGrid.gameObject);

			if (resourceGridItemPrefab != null)
			{
				if (manifest.collectedResources != null && manifest.collectedResources.Count > 0)
				{
					foreach (KeyValuePair<string, int> resource in manifest.collectedResources)
					{
						// Zero or negative amounts get no row.
						if (resource.Value > 0)
						{
							GameObject itemObject = UIUtil.AddChild(resourceGrid.gameObject, resourceGridItemPrefab);
							ResourceSummaryGridItem item = itemObject.GetComponent<ResourceSummaryGridItem>();
							if (item != null)
							{
								item.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(resource.Key);
								item.labelText = string.Format("{0:n0}", resource.Value);
								// While AdHelper reports an active cooldown, each resource row
								// gets a shimmer component and a green label.
								if(AdHelper.instance.isCooldownActive())
								{
									item.icon.gameObject.AddComponent<ButtonShimmer>();
									item.label.color = Color.green;
								}
							}
						}
					}
				}

				// Medal and tournament-point rows are added after the resources, and only for
				// positive deltas.
				if (manifest.pvpMedalDelta > 0)
				{
					GameObject itemObject = UIUtil.AddChild(resourceGrid.gameObject, resourceGridItemPrefab);
					ResourceSummaryGridItem item = itemObject.GetComponent<ResourceSummaryGridItem>();
					if (item != null)
					{
						item.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/PVPMedalIcon");
						item.labelText = manifest.pvpMedalDelta.ToString();
					}
				}

				if (manifest.userTournamentPointsDelta > 0)
				{
					GameObject itemObject = UIUtil.AddChild(resourceGrid.gameObject, resourceGridItemPrefab);
					ResourceSummaryGridItem item = itemObject.GetComponent<ResourceSummaryGridItem>();
					if (item != null)
					{
						item.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/campaign/UserTournamentIcon");
						item.labelText = manifest.userTournamentPointsDelta.ToString();
					}
				}
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private void CloseDialog()
	{
		// Guard as CloseDialog can be called more than once per load.
		if (m_dialogClosed)
		{
			return;
		}
		m_dialogClosed = true;

		// Until the FTUE campaign is done, closing starts the next FTUE campaign battle instead,
		// and loadCityOnClose is ignored.
		if (!FTUEManager.instance.IsFTUECampaignDone())
		{
			UltraLoadManager.instance.StartIndeterminate("assault");
			FTUEManager.instance.StartNextFTUECampaignBattle();
		}
		else
		{
			if (FTUEManager.instance.AreAllBasicFTUEsDone())
			{
				Jallatro.Data.Idle.IdleAction action = new Jallatro.Data.Idle.DisplayAttackDialogIdleAction();
				// The action is queued only once every basic FTUE is done, with priority
				// int.MaxValue.
				action.priority = int.MaxValue;
				IdleActionManager.instance.QueueAction(action, true);
			}

			if (loadCityOnClose)
			{
				UltraLoadManager.instance.StartIndeterminate("user_city");
				UltraLoadManager.LoadLevel("user_city");
			}
			else
			{
				Close();
			}
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private IEnumerator StartMissionCompleteFTUE()
	{
		// STAMP reward FTUE.
		// Delay until the user metadata is available
		while (UserManager.instance.metadata == null)
		{
			// Polls every 0.1 seconds; the FTUE checks below run only after metadata exists.
			yield return new WaitForSeconds(0.1f);
		}

		// Only a session launched through StartGameSceneController qualifies.
		bool startGameFlow = (SessionManager.instance.launchedSceneControllerType == typeof(StartGameSceneController));
		BattleManifest battleManifest = UserManager.instance.battleManifest;
		
		// Dont start FTUE if in another flow or if all FTUE has completed already or there is another FTUE in progress.
		if (startGameFlow &&
			battleManifest != null &&
			!FTUEManager.instance.AreAllBasicFTUEsDone() &&
			!FTUEManager.instance.IsAnyFTUEActive())
		{
			// The rewards FTUE starts only if it is not yet done, and only for level 1 of
			// "campaign_default" finished with exactly 1 star.
			if(!FTUEManager.instance.IsFTUEDone("FTUERewardsDone") && 
				battleManifest.campaignName == "campaign_default" && 
				battleManifest.campaignLevel == 1 && 
				battleManifest.campaignStars == 1)
			{
				FTUEManager.instance.StartFTUE("FTUERewards");
			}
		}
	}
}
