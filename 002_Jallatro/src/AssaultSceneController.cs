/*
 * Runs the battle scene from startup until it becomes active. Awake sets up global physics and
 * pooled UI. Start either waits for the SCENES_LOADED message or calls ScenesLoaded directly.
 * ScenesLoaded makes sure a battle manifest exists, disables this controller and builds the world
 * through Display. Item-loaded messages count toward a progress total, and the WORLD_READY message
 * configures the city, squad and guild bosses. When loading ends, ActivateScene turns the camera
 * and the controller back on, so Update only ticks the battle timer once the scene is shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(GridSystemManager))]
[RequireComponent(typeof(RoadManager))]
public class AssaultSceneController : BaseSceneController
{
    #region BaseSceneController
    protected override void Awake()
    {
        base.Awake();

        // The sound manager is initialized here, before ScenesLoaded caches and plays clips on it.
        MonoBehaviourSingleton<UltraSoundManager>.instance.Initialize();

        // CACHE OUR LOOM OBJECT BEFORE OUR DOTNET THREADS SPIN UP AND START LOOKING FOR IT...
        if(Loom.Current)
        {
            Loom loom = Loom.Current.GetComponent<Loom>();
        }

		// SETUP COLLIDER LAYER COLLISIONS
        Physics.IgnoreLayerCollision(16, 16);
		// IgnoreLayerCollision changes project-wide physics settings, so these pairs stay ignored
		// after this scene unloads.
		Physics.IgnoreLayerCollision(20, 20);
		Physics.IgnoreLayerCollision(17, 20);
		Physics.IgnoreLayerCollision(16, 20);
		Physics.IgnoreLayerCollision(16, 31);
		Physics.IgnoreLayerCollision(17, 31);
		Physics.IgnoreLayerCollision(31, 31);

		// PRELOAD SOME COMMON UI ASSETS AND PREFABS
		MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm("gui/WorldText", 10);
		// The pools are filled ahead of time, with 10 world texts and 8 health bars.
		MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm("gui/widgets/AttachableHealthBar", 8);		
    }

    /// <summary>
    /// When the game flow started elsewhere, the loader sends SCENES_LOADED later. When the scene
    /// was launched directly, nothing will send it, so setup runs at once.
    /// </summary>
    public override void Start()
    {
        base.Start();

        // ALLOW SCENE INITIALIZATION TO COMPLETE BEFORE MOVING TO NEXT PHASE
		if(startGameFlow)
		{
        	Messenger.AddListener("SCENES_LOADED", ScenesLoaded);	
		}
		else
		{
			// NOTE: ScenesLoaded() expects UltraLoadManager to have been called & have already started its
			// initializing sequence...
			ScenesLoaded();
		}
    }
    #endregion

	#region MonoBehaviour

    protected override void OnDestroy()
    {
        // The static container is cleared so that the next Display builds a fresh one instead of
        // reusing a destroyed object.
        GroundTrail.FootstepContainer = null;
	}
	
    void Update()
    {
        // This only runs while the controller is enabled, that is, after ActivateScene. Load time
        // therefore does not use up battle time.
        if (BattleManager.instance)
        {
            BattleManager.instance.UpdateBattleTimeLeft(Time.deltaTime);
        }
    }

	#endregion

    #region SceneController

    /// <summary>
    /// The listener is removed first so that a repeated SCENES_LOADED message cannot run setup
    /// twice.
    /// </summary>
    public void ScenesLoaded()
    {
		if(startGameFlow)
		{
	        Messenger.RemoveListener("SCENES_LOADED", ScenesLoaded);
		}

        MonoBehaviourSingleton<UltraLoadManager>.instance.DisplayLoaderWidget();

        // IF USER MANAGER IS NOT INIT... LOAD OFFLINE MANIFEST...
		if (typeof(AssaultSceneController) == SessionManager.instance.launchedSceneControllerType)
		{			
	        // This branch runs only when this scene itself was launched. It starts UserManager
	        // with false and falls back to the offline manifest, so the battle can run without the
	        // normal game flow.
	        if (!MonoBehaviourSingleton<UserManager>.instance.initialized)
	        {
	            MonoBehaviourSingleton<UserManager>.instance.Initialize (false);
	        }

			if (MonoBehaviourSingleton<UserManager>.instance.battleManifest == null)
			{
				MonoBehaviourSingleton<UserManager>.instance.battleManifest = OfflineHelper.instance.GetOfflineManifest();
			}
		}
		
		// ASSUMING WE HAVE A MANIFEST AT THIS POINT, DISPLAY US
        if (MonoBehaviourSingleton<UserManager>.instance.battleManifest != null)
		{
            // NOTE: CONSIDER THESE START BREADCRUMBS TO BE THE END OF NAVIGATION & START OF GAMEPLAY...
            BattleManager.instance.RefreshUserEventSchoolBonuses();
            BattleManager.instance.RefreshStatMultipliersFromBuildings();
            BattleManager.instance.RefreshStatMultipliersFromBuildingResearch();

            string breadCrumb = "start";

			// For example, campaign "ftue" level 2 gives "start:ftue:2". An empty campaign name
			// leaves just "start".
			if(MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignName != string.Empty)
			{
				breadCrumb += ":" + MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignName + ":" + MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignLevel;
			}

            // YIELD UNTIL OUR WORLD AND DEPENDENTS ARE READY...
            this.enabled = false;
            // The WORLD_READY handler finishes city, squad and boss setup and removes itself.
            Messenger.AddListener("WORLD_READY", OnWorldReady);

            MonoBehaviourSingleton<UltraSoundManager>.instance.CacheAudioClip(AudioClipName.BossBattle);

            Jallatro.Utils.UnitItemUtil.WarmUp();
			Display();
        }
        // Loops stop whether or not a manifest was found, before the theme music starts.
        MonoBehaviourSingleton<UltraSoundManager>.instance.StopAllLoops();

		// NOTE: AUDIO CLIPS ARE KEYED BY THEME ID... CAN REPLACE 'ASSAULT' IF SET UP 1:1 IN SOUNDMANAGER OR IF WE NEED OTHER AUDIO CUES/SENTIMENTS...
		// PLAY ASSAULT MUSIC LOOP...
		string musicLoopName = "assault";

		// Only the "dungeon_theme" tile set changes the loop. Every other theme plays "assault".
		if(BattleManager.instance.CurrentManifest.tileSetTheme == "dungeon_theme")
		{
			musicLoopName = "dungeon";
		}
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(musicLoopName, true);
    }
    #endregion

    #region AssaultSceneController

    private void Display()
    {
        BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
        // All defender items go to Populate, but only those the filter keeps count toward the load
        // total.
        List<ItemModel> items = manifest.defenderItems.ToList();
        List<GridItemModel> gridItems = ItemUtil.FilterGridItemsInWorld(items);

        // WAIT FOR ALL ITEMS TO BE LOADED...
        m_totalItemsToLoad = gridItems.Count + 6;
		MonoBehaviourSingleton<UltraLoadManager>.instance.BeginSceneInitialization();

        // TEMPORARILY DISABLE OUR MAIN CAMERA TO AVOID RENDERING THE UNPREPARED SCENE
        CameraUtil.GetMainCamera().enabled = false;

        // LISTEN FOR ITEM LOAD COMPLETION INDICATORS FROM GRID ITEMS...
        Messenger.AddListener("ITEM_FINISHED_LOADING", NotifyItemLoaded);

		// The theme is applied before Populate so that decorations use it while items are placed.
		EnvironmentTheme theme = EnvironmentTheme.Create (manifest.tileSetTheme);
		MonoBehaviourSingleton <GridDecoratorManager>.instance.UseEnvironmentTheme (theme);
        GridSystemManager.instance.Populate(items, false);

        // CONSTRUCT OUR GROUND TRAIL CONTAINER, ONE TIME!
        GroundTrail.FootstepContainer = new GameObject();
        GroundTrail.FootstepContainer.name = "Footsteps";

        StartCoroutine(StartAssaultFTUE());
    }

    /// <summary>
    /// Polls every 0.1 seconds until user metadata exists, then starts at most one tutorial. It
    /// runs only in the normal game flow when no tutorial is already active. Level 1 or 2 of "ftue"
    /// starts if not done yet; otherwise "campaign_default" levels start one if the level is not
    /// completed and it has a start tutorial.
    /// </summary>
    IEnumerator StartAssaultFTUE()
    {
        while (MonoBehaviourSingleton<UserManager>.instance.metadata == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
        if (startGameFlow && manifest != null && !FTUEManager.instance.IsAnyFTUEActive())
        {
            if (!FTUEManager.instance.IsFTUEDone("FTUELevel1Done") &&
                manifest.campaignName == "ftue" &&
                manifest.campaignLevel == 1)
            {
                FTUEManager.instance.StartFTUE("FTUELevel_1");
            }
            else if (!FTUEManager.instance.IsFTUEDone("FTUELevel2Done") &&
                     manifest.campaignName == "ftue" &&
                     manifest.campaignLevel == 2)
            {
                FTUEManager.instance.StartFTUE("FTUELevel_2");
            }
            else if (manifest.campaignName == "campaign_default")
            {
                bool hasCompletedLevel = CampaignHelper.instance.HasCompletedLevel(manifest.campaignName, manifest.campaignLevel, 1); 
                bool hasBattleStartFTUE = CampaignHelper.instance.HasBattleStartFTUE(manifest.campaignName, manifest.campaignLevel); 


                if (!hasCompletedLevel && hasBattleStartFTUE)
                {
                    FTUEManager.instance.StartFTUE("ContextualFTUEDefaultCampaignStart");
                    // Setting this flag stops the hero swap from checking auto-pilot itself while
                    // the campaign tutorial runs.
                    SwapHero.instance.skipAutoEnableAutoPilotCheck = true;
                }
            }
        }
    }
	
    private void OnWorldReady()	
    {
        // HasListener guards the removal, so a second WORLD_READY after removal does nothing here.
        if (Messenger.HasListener("WORLD_READY"))
        {
            Messenger.RemoveListener("WORLD_READY", OnWorldReady);
        }

        if(GridSystemManager.instance.addedGameObjects != null)
        {
            BattleManager.instance.ConfigureCityForBattle (GridSystemManager.instance.addedGameObjects);
        }

        // Arena battles skip creating squad members.
        if (!MonoBehaviourSingleton<UserManager>.instance.battleManifest.isArenaBattle)
        {
            MonoBehaviourSingleton<SquadManager>.instance.CreateSquadMembers();
        }

        // Guild bosses are only created here. They are activated later in ActivateScene, once the
        // scene is visible.
        if (MonoBehaviourSingleton <UserManager>.instance.battleManifest.isGuildBossBattle &&
            BattleManager.instance.guildBoss != null)
        {
            BattleManager.instance.guildBoss.CreateGuildBosses();
        }

        if (MonoBehaviourSingleton <UserManager>.instance.battleManifest != null && BattleManager.instance != null)
        {
			BattleManager.instance.RegistrationComplete();
		}
    }

    /// <summary>
    /// Each message advances the progress bar. When the count reaches the total, the listener is
    /// removed and OnSceneReady is passed as the callback for the end of initialization.
    /// </summary>
    private void NotifyItemLoaded()
    {
		MonoBehaviourSingleton<UltraLoadManager>.instance.UpdateSceneInitializationProgress(++m_loadedItems, m_totalItemsToLoad);

        if (m_loadedItems >= m_totalItemsToLoad)
        {
			Messenger.RemoveListener("ITEM_FINISHED_LOADING", NotifyItemLoaded);
			MonoBehaviourSingleton<UltraLoadManager>.instance.EndSceneInitialization(OnSceneReady);
        }
    }

    #region Coroutines

    void OnSceneReady()
    {
        StartCoroutine(ActivateScene());
    }

    IEnumerator ActivateScene()
    {
        // The half-second wait comes before the camera is turned on, so the first frames shown are
        // of the finished scene.
        yield return new WaitForSeconds(0.5f);

        // ENABLE OUR MAIN CAMERA
        CameraUtil.GetMainCamera().enabled = true;

        // ENABLE THIS CONTROLLER. OTHERWISE, UPDATE() DOESN'T GET CALLED...
        enabled = true;

        // ADD THE FPS COUNTER AFTER THE SCENE IS READY
        GameObjectUtil.GetOrCreateComponent<FPSStatTracker>(gameObject);

        if (MonoBehaviourSingleton<UserManager>.instance.battleManifest.isGuildBossBattle
            && BattleManager.instance.guildBoss != null)
        {
            BattleManager.instance.guildBoss.ActivateGuildBosses();
        }

        MonoBehaviourSingleton<UltraLoadManager>.instance.NotifySceneReady();
    }

    #endregion
    #endregion

    /// <summary>
    /// Called from the base Awake. It logs only in the normal game flow, in a form such as
    /// "AssaultSceneController:Awake:ftue:1". Otherwise nothing is logged.
    /// </summary>
    public override void LogBreadcrumb()
    {
		// CONSIDER THIS THE START OF GAMEPLAY & END OF NAVIGATION...
		if(startGameFlow)
		{
        	MonoBehaviourSingleton<LogManager>.instance.Breadcrumb(GetType().Name + ":Awake:" + MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignName+":"+MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignLevel);
		}
    }

    /// <summary>
    /// Both counters live for the life of this controller and are never reset, so Display is
    /// expected to run once.
    /// </summary>
    private int m_totalItemsToLoad;
    private int m_loadedItems;
}
