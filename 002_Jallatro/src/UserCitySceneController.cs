/*
 * Drives the player's city scene: it waits for the scene flow, loads the city's items into the
 * grid, and runs the design mode in which items are placed, paid for and saved. Display picks one
 * of two load paths, a one-pass path while basic tutorials are unfinished and a time-sliced path
 * otherwise; both reach OnCityLoaded, which sets cityLoaded and re-enables the main camera and
 * taps. StartDesignMode enters design mode, and OnAcceptOrCancel with EndDesignMode leaves it.
 * Each switch sets m_isTransitioningBetweenModes, and Update ties camera rotation to zoom until
 * OnTransitionBetweenModesComplete clears that flag. The grid state saved on entry is either
 * written out through a SaveCityTransaction or restored on cancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Manages the flow of some big-ticket items through the owned city. This includes logic
/// for loading all in-game items, preparing for placement of new items.
/// </summary>
[RequireComponent(typeof(GridSystemManager))]
[RequireComponent(typeof(RoadManager))]
[RequireComponent(typeof(UserCityControls))]
public class UserCitySceneController : BaseSceneController
{
	public const string UPGRADE_RECOMMENDATION_NAME = "UpgradeRecommendation";

	#region --- public properties ---

	public Camera cam;
	/// <summary>
	/// Euler angles the camera rotates toward on entering design mode; on leaving, Update walks the
	/// rotation back toward the angles captured at entry.
	/// </summary>
	public Vector3 designModeRotation = new Vector3(75, 90, 0);
	public float designModeSmoothTime = 0.05f;
	/// <summary>
	/// Becomes the zoom's maxDistance during design mode, the far end of the range the entry zoom
	/// heads toward.
	/// </summary>
	public float designModeDistance = 200;
	/// <summary>
	/// On devices not reported as low-end, unit Animators are switched off at or beyond this camera
	/// distance and back on below it; with 200, a distance of 200 disables them and 199 enables
	/// them.
	/// </summary>
	public float unitAnimationZoomDistanceThreshold = 200;

	public bool cityLoaded { get { return m_cityLoaded; } }

	public bool isDesignMode { get { return m_isDesignMode; } }

	public bool isTransitioningBetweenModes { get { return m_isTransitioningBetweenModes; } }

	#endregion

	#region --- private fields ---

	/// <summary>
	/// Load progress counters: NotifyItemLoaded increments m_loadedItems until it reaches
	/// m_totalItemsToLoad, then stops listening for item-load messages. This class never resets
	/// m_loadedItems.
	/// </summary>
	private int m_totalItemsToLoad = 0;
	private int m_loadedItems = 0;

	private bool m_cityLoaded = false;
	private bool m_unitAnimationsEnabled = true;

	// design mode
	private bool m_isDesignMode = false;
	private bool m_isTransitioningBetweenModes = false;
	/// <summary>
	/// Zoom percentage last applied to the rotation in Update; a frame whose zoom moves away from
	/// the mode's target leaves the rotation unchanged.
	/// </summary>
	private float m_lastZoomPercentage = 0;
	/// <summary>
	/// Camera zoom limits, smoothing and rotation captured by StartDesignMode and put back when the
	/// exit transition completes.
	/// </summary>
	private float m_restoreMinDistance;
	private float m_restoreMaxDistance;
	private Vector3 m_restoreRotation;
	private float m_restoreSmoothTime;
	private DampCameraZoom m_cameraZoom;
	private SlerpCameraRotate m_cameraRotate;

	/// <summary>
	/// Handle of the pending widget refresh, kept so a new request can stop the old one; null once
	/// the refresh has run.
	/// </summary>
	private Coroutine m_refreshUpgradeWidgetsCoroutine = null;

	#endregion

	#region --- life cycle ---

	/// <summary>
	/// Caches the camera's zoom and rotate components, which stay null if cam is unassigned or
	/// lacks them; the design-mode camera steps check for that. Also stops looping sounds before
	/// playing the city clip.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		if (cam != null)
		{
			m_cameraZoom = cam.GetComponent<DampCameraZoom>();
			m_cameraRotate = cam.GetComponent<SlerpCameraRotate>();
		}

		MonoBehaviourSingleton<UltraSoundManager>.instance.StopAllLoops();
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip("user_city", true);
	}

	public override void Start()
	{
		base.Start();

		// With the game flow running, Display waits for the SCENES_LOADED message; otherwise it
		// runs at once.
		if (startGameFlow)
		{
			Messenger.AddListener("SCENES_LOADED", ScenesLoaded);
		}
		else
		{
			ScenesLoaded();
		}

		// disable taps while loading
		if (UserCityControls.instance != null)
		{
			// OnCityLoaded switches taps back on once the city is in place.
			UserCityControls.instance.tapEnabled = false;
		}

		StartCoroutine(PreWarm());
	}

	/// <summary>
	/// Spreads warm-up work 0.1 seconds apart: the config pre-warm first, then each dialog loaded
	/// through the pool's camera preload. The returned object is destroyed straight away, so only
	/// the loading side effect is kept.
	/// </summary>
	private IEnumerator PreWarm()
	{
		MonoBehaviourSingleton<GameConfigManager>.instance.PreWarm();
		yield return new WaitForSeconds(0.1f);
		Destroy(MonoBehaviourSingleton<ObjectPoolManager>.instance.CameraPreLoad("gui/dialogs/CampaignDialog"));
		yield return new WaitForSeconds(0.1f);
		Destroy(MonoBehaviourSingleton<ObjectPoolManager>.instance.CameraPreLoad("gui/dialogs/ShopDialog"));
		yield return new WaitForSeconds(0.1f);
		Destroy(MonoBehaviourSingleton<ObjectPoolManager>.instance.CameraPreLoad("gui/dialogs/SquadDialog"));
		yield return new WaitForSeconds(0.1f);
		Destroy(MonoBehaviourSingleton<ObjectPoolManager>.instance.CameraPreLoad("gui/dialogs/SquadDialog"));
		yield return new WaitForSeconds(0.1f);
		Destroy(MonoBehaviourSingleton<ObjectPoolManager>.instance.CameraPreLoad("gui/dialogs/RevealFlowStartDialog"));
	}

	private void Update()
	{
		// camera controls
		if (m_isTransitioningBetweenModes && m_cameraZoom != null && m_cameraRotate != null)
		{
			// track the current zoom
			float current = m_cameraZoom.currentZoomPercentage;

			// see if we're heading toward the target zoom
			bool headingToward = m_isDesignMode ? current >= m_lastZoomPercentage : current <= m_lastZoomPercentage;

			// see if we've come all the way back down. hook rotation to zoom
			if (headingToward)
			{
				// Entering design mode the zoom climbs toward 1, and leaving it falls toward 0.
				// Only a frame moving in that direction updates the rotation, so a zoom that dips
				// from 0.6 to 0.55 while entering leaves the rotation at its 0.6 setting.
				m_cameraRotate.RotateToPercentage(current);
				m_lastZoomPercentage = current;

				// see if we're basically done
				Vector3 rotationCurrent = m_cameraRotate.CurrentRotation;
				Vector3 rotationTarget = m_isDesignMode ? designModeRotation : m_restoreRotation;

				// Completion is judged by rotation rather than zoom, since the rotation only
				// advances while the zoom heads the right way.
				if (CameraUtil.AreAlmostEqual(rotationCurrent, rotationTarget))
				{
					// zoom is probably done but cancel it anyways, just to be safe
					m_cameraZoom.CancelZoom();
					OnTransitionBetweenModesComplete();
				}
			}
		}

		// disable unit animations on low-end devices when not zoomed-in
		if (!QualitySettingsUtil.IsLowEndDevice())
		{
			// Runs only on devices not reported as low-end. There the flag keeps the Animators
			// from being toggled every frame, so each crossing of the threshold flips them once.
			// Low-end devices have theirs switched off once in OnCityLoaded.
			if (m_unitAnimationsEnabled && m_cameraZoom.currentDistance >= unitAnimationZoomDistanceThreshold)
			{
				SetUnitAnimationsEnabled(false);
			}
			else if (!m_unitAnimationsEnabled && m_cameraZoom.currentDistance < unitAnimationZoomDistanceThreshold)
			{
				SetUnitAnimationsEnabled(true);
			}
		}

		// block input while loading
		if (DialogManager.instance && !m_cityLoaded)
		{
			// Until the city is loaded, the loading overlay is shown every frame. It blocks input
			// only when no dialog is open, so an open dialog stays usable.
			bool blockInput = false;
			if (DialogManager.instance.currentDialog == null)
			{
				blockInput = true;
			}
			DialogManager.instance.ShowClickthroughLoading(blockInput);
		}

		// show/hide side elements
		if (HUDManager.instance)
		{
			// Side HUD elements are hidden whenever design mode is on or any dialog is showing;
			// this is re-evaluated every frame.
			if (m_isDesignMode || (DialogManager.instance && DialogManager.instance.currentDialog))
			{
				HUDManager.instance.SetSideElementsVisible(false);
			}
			else
			{
				HUDManager.instance.SetSideElementsVisible(true);
			}
		}
	}

	#endregion

	#region --- public methods ---

	protected override void InitializeQualitySettings()
	{
		base.InitializeQualitySettings();
		// Set after the base settings so this scene's shadow distance overrides them.
		QualitySettings.shadowDistance = 115;
	}

	public void RefreshNotificationDots()
	{
		if (HUDManager.instance != null)
		{
			HUDManager.instance.RefreshNotificationDots();
		}
	}

	#endregion

	#region --- private methods ---

	/// <summary>
	/// Triggered after all of the other pre-game scenes have loaded.
	/// </summary>
	private void ScenesLoaded()
	{
		// Removing the listener makes this handler run once, even if SCENES_LOADED is sent again.
		if (startGameFlow)
		{
			Messenger.RemoveListener("SCENES_LOADED", ScenesLoaded);
		}

		Display();

	}

	/// <summary>
	/// Handle the display of all of this scene's important data.
	/// </summary>
	protected virtual void Display()
	{
		// The main camera stays off until OnCityLoaded re-enables it, so the city is not rendered
		// while it is being built.
		Camera cam = CameraUtil.GetMainCamera();
		cam.enabled = false;

		// load basic stuff
		if (!MonoBehaviourSingleton<UserManager>.instance.initialized)
		{
			MonoBehaviourSingleton<UserManager>.instance.Initialize(false);
		}

		// load rest of in-game items
		if (!MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone())
		{
			// While basic tutorials remain, the city loads in one pass with the tutorial start
			// running alongside. Once they are done, idle actions are queued and items load in the
			// time-sliced mode.
			StartCoroutine(StartCityFTUE());
			StartCoroutine(LoadCityInSyncMode());
		}
		else
		{
			StartCoroutine(TriggerCityIdleActions());
			StartCoroutine(LoadCityInAsyncMode());
		}

		RefreshNotificationDots();
	}

	private IEnumerator StartCityFTUE()
	{
		// Polls every 0.1 seconds until user metadata and the dialog manager both exist.
		while (MonoBehaviourSingleton<UserManager>.instance.metadata == null || DialogManager.instance == null)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// Exits without starting a tutorial or signalling scene-ready when the game flow is not
		// running, when all basic tutorials are done, or when one is already active.
		if (!startGameFlow || MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone()
		|| MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive())
		{
			yield break;
		}

		// Starts only the first unfinished step in the order rubies, first raid, city. With rubies
		// done and the raid not, FTUERaid1Start runs and FTUECity is not started here.
		if (!MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("FTUERubiesDone"))
		{
			MonoBehaviourSingleton<FTUEManager>.instance.StartFTUE("FTUERubies");
		}
		else if (!MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("FTUERaid1Done"))
		{
			MonoBehaviourSingleton<FTUEManager>.instance.StartFTUE("FTUERaid1Start");
		}
		else if (!MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("FTUECityDone"))
		{
			MonoBehaviourSingleton<FTUEManager>.instance.StartFTUE("FTUECity");
		}

		MonoBehaviourSingleton<UltraLoadManager>.instance.NotifySceneReady();
	}

	protected IEnumerator LoadCityInSyncMode()
	{
		// Grid items report through ITEM_FINISHED_LOADING while PopulateAsync runs; experiential
		// items are counted directly below.
		List<ItemModel> models = MonoBehaviourSingleton<UserManager>.instance.items.ToList();
		List<GridItemModel> gridItemModels = ItemUtil.FilterGridItemsInWorld(models);
		List<ExperientialItemModel> experientialItemModels = ItemUtil.FilterItemsOfType<ExperientialItemModel>(models);
		// The expected total is experiential items plus grid items in the world plus 6, so 3
		// experiential and 12 grid items give 21.
		m_totalItemsToLoad = experientialItemModels.Count + gridItemModels.Count + 6;

		MonoBehaviourSingleton<GridDecoratorManager>.instance.UseEnvironmentTheme(EnvironmentTheme.Create("city_theme"));

		// Subscribing before PopulateAsync starts means no item-finished message from the grid is
		// missed.
		Messenger.AddListener("ITEM_FINISHED_LOADING", NotifyItemLoaded);
		yield return StartCoroutine(GridSystemManager.instance.PopulateAsync(models, true));

		// In this mode every experiential item is preloaded before OnCityLoaded is started.
		foreach (ExperientialItemModel model in experientialItemModels)
		{
			ItemUtil.PreLoadItem(model);
			NotifyItemLoaded();
		}

		// OnCityLoaded is started without being awaited, so this coroutine ends while that one
		// runs its delay.
		StartCoroutine(OnCityLoaded());
	}

	private IEnumerator TriggerCityIdleActions(){
		
		// wait for UM, DM
		while(DialogManager.instance == null || !MonoBehaviourSingleton<UserManager>.instance.initialized){
			yield return new WaitForSeconds(0.1f);
		}

		if(MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone())
		{
			// The attack dialog action is queued only when there is no battle manifest and no
			// action of that type is already queued, so repeated runs do not stack them.
			if(MonoBehaviourSingleton<UserManager>.instance.battleManifest == null
				&& !MonoBehaviourSingleton<IdleActionManager>.instance.HasQueuedActionsByType(typeof(DisplayAttackDialogIdleAction)))
			{
				IdleAction action  = new DisplayAttackDialogIdleAction{ priority = MonoBehaviourSingleton<IdleActionManager>.instance.GetActionPriority<DisplayAttackDialogIdleAction>() };
				MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(action);
			}
			// Start engineer idle actions
			if(BuildingResearchHelper.instance.IsEnabled() && !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("ContextualFTUEBuildingResearchDone")){
				// The building-research tutorial action is queued when research is enabled and
				// that tutorial is not yet done.
				IdleAction action  = new StartContextualFTUEBuildingResearchIdleAction{ priority = MonoBehaviourSingleton<IdleActionManager>.instance.GetActionPriority<StartContextualFTUEBuildingResearchIdleAction>() };
				MonoBehaviourSingleton<IdleActionManager>.instance.QueueAction(action);
			}
		}
		// On this path scene-ready is signalled whether or not any action was queued.
		MonoBehaviourSingleton<UltraLoadManager>.instance.NotifySceneReady();
		// Things can get stuck here, so they can also retry when switching scenes
		MonoBehaviourSingleton<IAPManager>.instance.ProcessPendingProvisions();
	}

	private IEnumerator LoadCityInAsyncMode()
	{
		// Waits two seconds before reading the item list.
		yield return new WaitForSeconds(2);
		List<ItemModel> models = MonoBehaviourSingleton<UserManager>.instance.items.ToList();
		List<GridItemModel> gridItemModels = ItemUtil.FilterGridItemsInWorld(models);
		List<ExperientialItemModel> experientialItemModels = ItemUtil.FilterItemsOfType<ExperientialItemModel>(models);
		m_totalItemsToLoad = experientialItemModels.Count + gridItemModels.Count + 6;

		MonoBehaviourSingleton<GridDecoratorManager>.instance.UseEnvironmentTheme(EnvironmentTheme.Create("city_theme"));

		Messenger.AddListener("ITEM_FINISHED_LOADING", NotifyItemLoaded);
		yield return StartCoroutine(GridSystemManager.instance.PopulateAsync(models, true));

		// Unlike the one-pass path, OnCityLoaded is awaited here. The city is therefore flagged
		// loaded, with the camera enabled, before experiential items are preloaded.
		yield return StartCoroutine(OnCityLoaded());

		// Time slicing: items are processed back to back until 50 ms have passed since the window
		// opened, then the loop pauses 0.25 seconds and opens a new window. If the first five
		// items take 60 ms in total, the pause comes after the fifth.
		int millisecondsBeforeYield = 50;
		System.DateTime timeForNextYield = System.DateTime.UtcNow.AddMilliseconds(millisecondsBeforeYield);
		foreach (ExperientialItemModel model in experientialItemModels)
		{
			// If a dialog opens, give up processing until it closes
			yield return StartCoroutine(DialogManager.instance.CheckForDialogInteraction());

			ItemUtil.PreLoadItem(model);
			NotifyItemLoaded();

			// Only yield if there has been enough business this frame
			if (System.DateTime.UtcNow > timeForNextYield)
			{
				timeForNextYield = System.DateTime.UtcNow.AddMilliseconds(millisecondsBeforeYield);
				yield return new WaitForSeconds(0.25f);
			}
		}
	}

	private IEnumerator OnCityLoaded()
	{
		// Half a second passes before the city is flagged loaded. PlaceNewItemCoroutine and the
		// loading overlay in Update key off that flag.
		yield return new WaitForSeconds(0.5f);
		m_cityLoaded = true;

		// The loading overlay is hidden only when no dialog is open. Otherwise it is left as it
		// is, since Update stops managing it once the flag is set.
		if(DialogManager.instance.currentDialog == null) {
			DialogManager.instance.HideClickthroughLoading();
		}

		if (cam && RoadManager.instance)
		{
			// The camera starts centred on the road's centre position.
			Vector3 focusPosition = RoadManager.instance.GetCenterPosition();
			CameraUtil.FocusCameraOnCoordinates(cam, focusPosition);
		}

		Camera mainCam = CameraUtil.GetMainCamera();
		mainCam.enabled = true;

		if (UserCityControls.instance)
		{
			UserCityControls.instance.tapEnabled = true;
			// Pan clamping is off in the normal view; design mode switches between the grid-edge
			// and populated-grid clamps.
			UserCityControls.instance.ClampPanToPopulatedGrid(enableClamp: false);
		}

		// Low-end devices start with unit animations off.
		if (QualitySettingsUtil.IsLowEndDevice() && m_unitAnimationsEnabled)
		{
			SetUnitAnimationsEnabled(false);
		}

		StartRefreshUpgradeWidgetsCoroutine();
	}

	/// <summary>
	/// Start refreshing time-based upgrade widgets, waiting a bit to let things settle.
	/// </summary>
	public void StartRefreshUpgradeWidgetsCoroutine()
	{
		// Stopping any pending refresh means back-to-back calls produce a single refresh 0.5
		// seconds after the last call.
		if (m_refreshUpgradeWidgetsCoroutine != null)
		{
			StopCoroutine(m_refreshUpgradeWidgetsCoroutine);
		}

		m_refreshUpgradeWidgetsCoroutine = StartCoroutine(RefreshUpgradeWidgetsCoroutine());
	}

	private IEnumerator RefreshUpgradeWidgetsCoroutine()
	{
		yield return new WaitForSeconds(0.5f);

		UpgradeHelper.instance.RefreshUpgradeInProgress();
		UpgradeHelper.instance.RefreshUpgradeWidgets();
		// Clearing the handle marks that no refresh is pending.
		m_refreshUpgradeWidgetsCoroutine = null;
	}

	private void NotifyItemLoaded()
	{
		// Counts both grid item messages and direct calls for experiential items; once the count
		// reaches the total, the listener is removed. Calls past that point only increment the
		// counter.
		m_loadedItems++;

		if (m_loadedItems >= m_totalItemsToLoad)
		{
			if (Messenger.HasListener("ITEM_FINISHED_LOADING"))
			{
				Messenger.RemoveListener("ITEM_FINISHED_LOADING", NotifyItemLoaded);
			}
		}
	}

	public void StartPlaceNewItemCoroutine(string itemName)
	{
		StartCoroutine(PlaceNewItemCoroutine(itemName));
	}

	private IEnumerator PlaceNewItemCoroutine(string itemName)
	{
		// Checks at every end of frame, so a placement requested during loading waits until
		// OnCityLoaded has set the flag.
		while (!cityLoaded)
		{
			yield return new WaitForEndOfFrame();
		}

		PlaceNewItem(itemName);
	}

	/// <summary>
	/// Creates the item as a placement preview at the camera's focus point. If the grid finds a
	/// valid spot, the item joins the grid, is turned to the road, fences and gates are refreshed,
	/// and design mode starts with the item selected. Otherwise the item is destroyed and a
	/// no-location alert is shown. The preview is held in
	/// ConstructableObjectBehaviour.CurrentPreviewObject, which OnAcceptOrCancel, SaveChanges and
	/// UndoChanges read.
	/// </summary>
	public virtual void PlaceNewItem(string itemName)
	{
		// instantiate item
		GameObject item = ItemUtil.InstantiateItem(itemName);

		if (item)
		{
			ConstructableObjectBehaviour constructable = item.GetComponent<ConstructableObjectBehaviour>();

			if (constructable != null)
			{
				// set to preview
				constructable.IsPreview = true;
				ConstructableObjectBehaviour.CurrentPreviewObject = constructable;

				GameObject city = GameHelper.GetCityGameObject();

				if (city != null)
				{
					item.transform.parent = city.transform;
				}

				// The spot is sought from the camera's current focus, so the item appears where
				// the view is centred.
				Vector3 targetPosition = CameraUtil.GetCameraFocusCoordinates(cam);

				if (GridSystemManager.instance.MoveToPlacementPosition(item, targetPosition))
				{
					// add to grid
					GridSystemManager.instance.AddItemToGrid(item, reposition: false);

					// placed on road
					if (RoadManager.instance)
					{
						RoadManager.instance.RotateItemToRoad(item);

						// update road
						RoadManager.instance.RefreshFences();
						RoadManager.instance.RefreshGates();
					}

					// focus camera on placed item
					Vector3 newItemPosition = item.transform.position;
					CameraUtil.FocusCameraOnCoordinates(cam, newItemPosition);

					// enter design mode
					StartDesignMode();

					SelectableObjectBehaviour selectableObjectBehaviour = item.GetComponent<SelectableObjectBehaviour>();

					if (selectableObjectBehaviour)
					{
						selectableObjectBehaviour.Select();
					}
				}
				else
				{
					// destroy item
					Destroy(item);

					// show message
					DialogHelper.DisplayAlert("PlaceNewBuildng_NoValidLocation");
				}
			}
			else
			{
				Debug.LogWarning("Item does not have a ConstructableObjectBehaviour component.");
			}
		}
		else
		{
			Debug.LogWarning("Failed to instantiate item " + itemName);
		}
	}

	/// <summary>
	/// Resolves design mode. Accepting on a valid grid with a preview item charges that item's shop
	/// costs, then saves and exits only inside the purchase callback; if the callback is not
	/// invoked, design mode stays open. Accepting without a preview item saves at once. Accepting
	/// on an invalid grid, or cancelling, restores the saved grid instead.
	/// </summary>
	public void OnAcceptOrCancel(bool accepted)
	{
		if (accepted)
		{
			if (GridSystemManager.instance.IsGridValid())
			{
				if (ConstructableObjectBehaviour.CurrentPreviewObject != null)
				{
					// buy new item if necessary
					ShopItemConfig config = ShopHelper.instance.GetShopItemConfigByActionParam("itemName", ConstructableObjectBehaviour.CurrentPreviewObject.FinishedName);
					// The shop entry is found by matching its itemName action parameter to the
					// preview's finished name.
					Dictionary<string, int> costs = config.resourceCosts;

					// apply new item to city
					AnalyticsHelper.TrackEconomyEventStart("Purchase Building", "Shop", "+1 " + ConstructableObjectBehaviour.CurrentPreviewObject.name, null, string.Empty);

					// Dialogs are cleared before the purchase begins.
					DialogManager.instance.ClearDialogStack(null);

					PurchaseHelper.Purchase(costs, () =>
						{
							SaveChanges();
							EndDesignMode();
						}
					);
				}
				else
				{
					SaveChanges();
					EndDesignMode();
				}
			}
			else
			{
				UndoChanges();
				EndDesignMode();
				Debug.LogWarning("Accept button was active, but grid is invalid.");
			}
		}
		else
		{
			// Cancelling closes any open dialog before the grid is restored.
			if (DialogManager.instance.currentDialog != null)
			{
				DialogManager.instance.currentDialog.Close();
			}

			UndoChanges();
			EndDesignMode();
		}
	}

	/// <summary>
	/// Bundles every change into one SaveCityTransaction: the preview item, the road if modified,
	/// and any grid items the grid reports as modified. The transaction is queued only if at least
	/// one of these is present, and nothing is saved when the grid is invalid.
	/// </summary>
	protected void SaveChanges()
	{
		if (GridSystemManager.instance.IsGridValid())
		{
			bool modified = false;

			// save city
			SaveCityTransaction txn = new SaveCityTransaction("SaveCity", null, OnSaveCityTransactionComplete);

			// save new item
			if (ConstructableObjectBehaviour.CurrentPreviewObject != null)
			{
				ItemModel newItem = ConstructableObjectBehaviour.CurrentPreviewObject.Model;
				// AcceptPlacement runs before the transaction is queued.
				ConstructableObjectBehaviour.CurrentPreviewObject.AcceptPlacement();
				txn.newItem = newItem;
				txn.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;

				// If we're offline, give the item a confirmed objectId up front
				if (MonoBehaviourSingleton<TransactionManager>.instance.offlineMode)
				{
					// Online, the objectId is filled in later by OnSaveCityTransactionComplete
					// instead.
					newItem.objectId = System.Guid.NewGuid().ToString();
				}

				modified = true;
			}

			// save road
			if (RoadManager.instance && RoadManager.instance.IsRoadModified())
			{
				txn.road = RoadManager.instance.roadItemModel;
				modified = true;
			}

			// save all other items in grid
			List<GridItemModel> itemModels = GridSystemManager.instance.GetModifiedItems();

			if (itemModels.Count > 0)
			{
				txn.items = itemModels;
				modified = true;
			}

			// save to cloud if anything was modified
			if (modified)
			{
				MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(txn);
			}
		}
		else
		{
			Debug.LogWarning("We tried to save an invalid grid. This probably means we are going to have buildings that don't work anymore but still appear in the world");
		}
	}

	/// <summary>
	/// Referencing transactionResult.data, see if the result had data for an item and update our copy with the new ObjectId.
	/// </summary>
	void OnSaveCityTransactionComplete (TransactionResult result)
	{
		// Only results for a SaveCityTransaction that carries a new item are considered. The
		// result data must be a dictionary holding a newItem Parse object, whose objectId is
		// copied onto the transaction's item. A missing key is ignored without a message; a
		// warning is logged only when GetItemModel returns null.
		SaveCityTransaction savedtxn = result.transaction as SaveCityTransaction;

		if (savedtxn != null && savedtxn.newItem != null)
		{
			Dictionary<string, object> data = result.data as Dictionary<string, object>;

			if (data != null && data.ContainsKey("newItem"))
			{
				// found our piece
				ItemModel newItemModel = ParseUtil.GetItemModel(data["newItem"] as Parse.ParseObject);

				if (newItemModel != null)
				{
					// set the ObjectId
					savedtxn.newItem.objectId = newItemModel.objectId;
				}
				else
				{
					Debug.LogWarning("New item was placed, but transaction result didn't contain it.");
				}
			}
		}
	}

	private void UndoChanges()
	{
		// The grid is first rolled back to the snapshot taken in StartDesignMode; then the preview
		// item is taken off the grid and its placement cancelled.
		GridSystemManager.instance.RestoreState();

		if (ConstructableObjectBehaviour.CurrentPreviewObject != null)
		{
			GridSystemManager.instance.RemoveItemFromGrid(ConstructableObjectBehaviour.CurrentPreviewObject.gameObject);
			ConstructableObjectBehaviour.CurrentPreviewObject.CancelPlacement();
		}
	}

	public void StartDesignMode()
	{
		// Ignored while already in design mode or while a transition is running.
		if (!m_isDesignMode && !m_isTransitioningBetweenModes)
		{
			MonoBehaviourSingleton<SessionManager>.instance.PlayEnds("Entering Design");

			m_isDesignMode = true;
			// Both flags are set together: design mode is on, and the camera transition runs until
			// Update sees the target rotation.
			m_isTransitioningBetweenModes = true;

			// save state
			GridSystemManager.instance.SaveState();
			// The snapshot taken by SaveState is what UndoChanges restores on cancel.
			GridSystemManager.instance.ShowOverlay();

			// hud
			HUDManager.instance.HideNavbar();
			HUDManager.instance.ShowAcceptAndCancelButtons(new HUDManager.AcceptOrCancelDelegate(OnAcceptOrCancel));

			// The road counter is skipped in the level editor subclass and whenever the road or
			// its path is missing; it shows the number of entries in the road's grid path.
			if (!(this is EditLevelSceneController) && RoadManager.instance != null
				&& RoadManager.instance.roadItemModel != null && RoadManager.instance.roadItemModel.gridPath != null)
			{
				HUDManager.instance.ShowRoadCounter(RoadManager.instance.roadItemModel.gridPath.Count);
			}

			// controls
			UserCityControls.instance.areItemsDraggable = true;
			// Pan and zoom stay off during the transition; OnTransitionBetweenModesComplete turns
			// pan back on.
			UserCityControls.instance.panEnabled = false;
			UserCityControls.instance.zoomEnabled = false;
			UserCityControls.instance.ClampPanToGridEdge();

			if (m_cameraRotate != null)
			{
				// The current rotation is stored so that leaving design mode can rotate back to
				// it.
				m_restoreRotation = m_cameraRotate.GetComponent<Camera>().transform.localEulerAngles;
				m_cameraRotate.StartRotation(m_restoreRotation, designModeRotation);
			}

			if (m_cameraZoom != null)
			{
				m_restoreMinDistance = m_cameraZoom.minDistance;
				m_restoreMaxDistance = m_cameraZoom.maxDistance;
				m_restoreSmoothTime = m_cameraZoom.smoothTime;

				// The zoom range now runs from the camera's present distance out to
				// designModeDistance, and the zoom heads for percentage 1. Update uses that rising
				// percentage to drive the rotation.
				m_cameraZoom.minDistance = CameraUtil.GetCurrentDistanceFromFocus(m_cameraZoom.GetComponent<Camera>());
				m_cameraZoom.maxDistance = designModeDistance;

				m_cameraZoom.smoothTime = designModeSmoothTime;
				m_cameraZoom.ZoomToPercentage(1);
			}

			// disable selected item
			SelectableObjectBehaviour keepItemBehaviour = GameObjectUtil.GetComponent<SelectableObjectBehaviour>(GridSystemManager.instance.keepItem, false);

			// The grid's keep item cannot be selected during design mode and is deselected if it
			// was the current selection; EndDesignMode makes it selectable again.
			if (keepItemBehaviour)
			{
				keepItemBehaviour.IsSelectable = false;

				if (keepItemBehaviour == SelectableObjectBehaviour.currentObject)
				{
					keepItemBehaviour.Deselect();
				}
			}

			// if selectedObjectBehaviour is not yet deselected, selection border must be refreshed
			if (SelectableObjectBehaviour.currentObject)
			{
				SelectableObjectBehaviour.currentObject.RefreshSelectionBorder();
			}

			UseDesignModeRenderSettings();

			MonoBehaviourSingleton<SessionManager>.instance.PlayStarts();
		}
	}

	protected void EndDesignMode()
	{
		// The END_DESIGN_MODE event is sent on every call, including calls the guard below skips.
		PlayMakerUtil.SendGlobalEvent("END_DESIGN_MODE", null);

		// Skipped when not in design mode or while the entry transition is still running;
		// RefreshAcceptButtonInteractable keeps the accept button off during transitions.
		if (m_isDesignMode && !m_isTransitioningBetweenModes)
		{
			MonoBehaviourSingleton<SessionManager>.instance.PlayEnds("Design Complete");

			m_isDesignMode = false;
			m_isTransitioningBetweenModes = true;

			// clear road: indicators will be cleared
			RoadManager.instance.Deselect();

			// update road borders
			RoadManager.instance.RefreshGates();
			RoadManager.instance.RefreshFences();

			// update grid decorators
			MonoBehaviourSingleton<GridDecoratorManager>.instance.RefreshTerrain();

			// hud
			GridSystemManager.instance.HideOverlay();
			HUDManager.instance.ShowNavbar();
			HUDManager.instance.HideAcceptAndCancelButtons();
			HUDManager.instance.HideRoadCounter();

			// controls
			UserCityControls.instance.areItemsDraggable = false;
			// Pan and zoom stay off until the exit transition finishes.
			UserCityControls.instance.panEnabled = false;
			UserCityControls.instance.zoomEnabled = false;
			UserCityControls.instance.ClampPanToPopulatedGrid(enableClamp: true);

			if (m_cameraRotate != null)
			{
				// Uses the same from and to rotations as on entry. With the zoom heading to 0,
				// Update moves the rotation back along that range toward m_restoreRotation.
				m_cameraRotate.StartRotation(m_restoreRotation, designModeRotation);
			}

			if (m_cameraZoom != null)
			{
				m_cameraZoom.ZoomToPercentage(0);
			}

			// re-enable final object
			SelectableObjectBehaviour keepItemBehaviour = GameObjectUtil.GetComponent<SelectableObjectBehaviour>(GridSystemManager.instance.keepItem, false);

			if (keepItemBehaviour)
			{
				keepItemBehaviour.IsSelectable = true;
			}

			// if current selectableObjectBehaviour is selected, context menu and selection border must be refreshed
			// empty buildingInfoData may cause the context menu not to be refreshed
			if (SelectableObjectBehaviour.currentObject != null)
			{
				SelectableObjectBehaviour.currentObject.RefreshContextMenu();
				SelectableObjectBehaviour.currentObject.RefreshSelectionBorder();
			}

			MonoBehaviourSingleton<SessionManager>.instance.PlayStarts();
		}
	}

	/// <summary>
	/// Called by Update once the rotation reaches its target. After entering, accept and cancel
	/// become usable, with cancel allowed only when no tutorial is active. After leaving, the zoom
	/// limits and smoothing saved on entry are put back, zoom is re-enabled and fog returns. In
	/// both cases pan is re-enabled, the transition flag is cleared and upgrade widgets are
	/// refreshed.
	/// </summary>
	private void OnTransitionBetweenModesComplete()
	{
		if (m_isDesignMode)
		{
			HUDManager.instance.SetAcceptButtonInteractable(true);
			HUDManager.instance.SetCancelButtonInteractable(!MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive());
		}
		else
		{
			m_cameraZoom.minDistance = m_restoreMinDistance;
			m_cameraZoom.maxDistance = m_restoreMaxDistance;
			m_cameraZoom.smoothTime = m_restoreSmoothTime;

			UserCityControls.instance.zoomEnabled = true;
			UserCityControls.instance.ClampPanToPopulatedGrid(enableClamp: false);

			UseRegularModeRenderSettings();
		}

		UserCityControls.instance.panEnabled = true;

		m_isTransitioningBetweenModes = false;

		UpgradeHelper.instance.RefreshUpgradeWidgets();
	}

	public void RefreshAcceptButtonInteractable()
	{
		// Accept is usable only when no transition is running and the grid is valid.
		HUDManager.instance.SetAcceptButtonInteractable(!m_isTransitioningBetweenModes && GridSystemManager.instance.IsGridValid());
	}

	/// <summary>
	/// Switches every Animator under each grid item. The flag is updated even if the grid manager
	/// or its item list is missing.
	/// </summary>
	private void SetUnitAnimationsEnabled(bool enabled)
	{
		if (GridSystemManager.instance && GridSystemManager.instance.items != null)
		{
			foreach (GameObject item in GridSystemManager.instance.items)
			{
				Animator[] animators = item.GetComponentsInChildren<Animator>();

				foreach (Animator animator in animators)
				{
					animator.enabled = enabled;
				}
			}
		}

		m_unitAnimationsEnabled = enabled;
	}

	/// <summary>
	/// Fog is off in design mode and turned back on in the regular view.
	/// </summary>
	private void UseDesignModeRenderSettings()
	{
		RenderSettings.fog = false;
	}

	private void UseRegularModeRenderSettings()
	{
		RenderSettings.fog = true;

		if (m_cameraZoom)
		{
			m_cameraZoom.FixFog(); // Hack: prevents the city scene from starting in design mode after switching quality settings twice in a session
		}
	}

	#endregion
}
