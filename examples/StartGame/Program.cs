// The start: does what Unity would do for the game and no more. It holds the scene table (each scene's root objects,
// with the components and serialized fields their controllers need), loads the start scene (or the scene named on the
// command line) and runs the player loop until the game's own start-up chain reaches its scene (the tutorial battle or
// the user's city; a named scene's working state, Ready) or a frame limit (env START_FRAMES, default 20000), printing
// the log. Exit code 0 when it arrived, 1 otherwise.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace StartGame
{
    public static class Host
    {
        // The scene table, in build order: "start_game" is index 0, the battle 1 and the city 2 (as the game reads
        // them: SessionManager pauses a battle on resume, AnalyticsHelper tells the battle from the city).
        public static void RegisterScenes()
        {
            // The start: the object with GameConfigInitializer (found by FindObjectOfType), the tutorial's FSM templates
            // (shipped under ftue/) that AddFTUETemplates hands to the FTUEManager, and the game manager, whose
            // transaction log level shows each server call in the log.
            Engine.RegisterScene("start_game", () =>
            {
                SceneObject("GameConfigInitializer").AddComponent<GameConfigInitializer>();
                var ftue = SceneObject("FTUETemplates", null, false).AddComponent<AddFTUETemplates>();
                ftue.ftueTemplates = FTUETemplates.Select(name => Resources.Load<FsmTemplate>("ftue/" + name)).ToList();
                Activate(ftue);
                var start = SceneObject("GameManager", "game_manager", false).AddComponent<StartGameSceneController>();
                start.transactionManagerDebugLogLevel = LogType.Log;
                Activate(start);
            });
            // The battle: its camera rig "_camera" (HeroControls finds its SNCameraController by that name), the
            // BattleManager and SwapHero it holds ("_hero": BattleManager finds the hero controls SwapHero adds to it by that
            // name), the city object, the battle's result FSM and the controller with its RequireComponents. (The guild boss
            // stands in the guild boss battle's layout, data/arena/arena_guild_boss, as the arena stands in the arena's.)
            Engine.RegisterScene("assault", () =>
            {
                MainCamera("_camera").gameObject.AddComponent<SNCameraController>();
                SceneObject("BattleManager").AddComponent<BattleManager>();
                SceneObject("_hero").AddComponent<SwapHero>();
                SceneObject("user_city", "user_city");   // where units spawned from plots live (GameHelper.GetCityGameObject; the units' goal seeking finds it by name)
                ResultFsm(SceneObject("BattleResult").AddComponent<PlayMakerFSM>().Fsm);
                SceneObject("GameManager", "game_manager").AddComponent<AssaultSceneController>();
            });
            // The city: its camera rig (zoom and rotation, the `cam` of the controller and the city controls) and the
            // controller with the components its RequireComponent names (added with it).
            Engine.RegisterScene("user_city", () =>
            {
                City<UserCitySceneController>();
            });
            // The developers' preview scene (opened in the editor, loaded by no code): the unit and weapon preview
            // panels and the name fields of PreviewPanelSceneController.
            Engine.RegisterScene("preview_panel", () =>
            {
                var preview = SceneObject("PreviewPanel", null, false).AddComponent<PreviewPanelSceneController>();
                preview.unitPreviewPanel = SceneObject("UnitPreview").AddComponent<UnitItemPreviewPanel>();
                preview.weaponPreviewPanel = SceneObject("WeaponPreview").AddComponent<EquipmentItemPreviewPanel>();
                preview.unitNameInputField = SceneObject("UnitName").AddComponent<UnityEngine.UI.InputField>();
                preview.weaponNameInputField = SceneObject("WeaponName").AddComponent<UnityEngine.UI.InputField>();
                Activate(preview);
            });
            // The developers' scenes (opened and played in the editor, not loaded by the game) each first emulate the start
            // when no session was started from the start scene (DebugUtil.EmulateStartGame: the config initializer, the
            // session, the assets).
            // The level editor: the city's scene with EditLevelSceneController, which starts the offline user
            // (OfflineHelper's offline_init) when no user is signed in.
            Engine.RegisterScene("level_editor", () =>
            {
                DebugUtil.EmulateStartGame();
                City<EditLevelSceneController>();
            });
            // The serializer (which a LevelLoader opens): its controller and the container whose first
            // child's behaviours it exports, here a tower plot.
            Engine.RegisterScene("serializer", () =>
            {
                DebugUtil.EmulateStartGame();
                SceneObject("tower").AddComponent<ItemStats>().transform.parent = SceneObject("AddChildObjectToSerialize").transform;
                SceneObject("GameManager", "game_manager").AddComponent<SerializerSceneController>();
            });
            // The admin scene: the controller that starts Parse, the admin dialog it hosts and the dialog manager with
            // its panel (where the admin dialog's confirms are stacked).
            Engine.RegisterScene("parse_admin", () =>
            {
                DebugUtil.EmulateStartGame();
                var dialogs = SceneObject("DialogManager", null, false).AddComponent<DialogManager>();
                dialogs.dialogPanel = SceneObject("DialogPanel");
                dialogs.dialogPanel.AddComponent<RectTransform>();   // a UI panel
                Activate(dialogs);
                var admin = SceneObject("ParseAdmin", null, false).AddComponent<ParseAdminSceneController>();
                admin.adminDialog = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("gui/dialogs/ParseAdminDialog")).GetComponent<ParseAdminDialog>();
                Activate(admin);
            });
            // The arena sandbox: the controller with its camera (the battle's camera rig "_camera", which the
            // hero controls find by name), the hero rig, the spawner of its wave, the grid that places the squad and
            // the BattleManager that lets the hero's attacks land (Attack.DoAttack needs an active battle).
            Engine.RegisterScene("arena", () =>
            {
                DebugUtil.EmulateStartGame();
                SceneObject("BattleManager").AddComponent<BattleManager>();
                var arena = SceneObject("GameManager", "game_manager", false).AddComponent<ArenaSceneController>();
                arena.gameObject.AddComponent<GridSystemManager>();
                arena.cam = MainCamera("_camera");
                arena.cam.gameObject.AddComponent<SNCameraController>();
                arena.hero = SceneObject("_hero").AddComponent<SwapHero>();
                arena.spawner = SceneObject("Spawner").AddComponent<SpawnPoint>();
                Activate(arena);
            });
        }

        // The city's scene (the user's city, the level editor) with its controller T; its camera looks down on the city
        // (a ray through the player's tap meets the ground) from within its zoom's bounds, which stay closer than design
        // mode's view (the controller's designModeDistance, 200, that design mode zooms out to), and pans over it (the
        // player's swipe, clamped by UserCityControls to the grid); EasyTouch's object raises the held finger's events.
        static void City<T>() where T : UserCitySceneController
        {
            var camera = MainCamera("Main Camera");
            camera.transform.position = new Vector3(0f, 160f, 0f);
            camera.transform.eulerAngles = new Vector3(45f, 90f, 0f);
            var zoom = camera.gameObject.AddComponent<DampCameraZoom>();
            (zoom.minDistance, zoom.maxDistance) = (100f, 180f);
            camera.gameObject.AddComponent<SlerpCameraRotate>();
            camera.gameObject.AddComponent<DampCameraPan>();
            SceneObject("EasyTouch").AddComponent<EasyTouch>();
            var city = SceneObject("GameManager", "game_manager", false).AddComponent<T>();
            city.cam = city.GetComponent<UserCityControls>().cam = camera;
            var grid = city.GetComponent<GridSystemManager>();   // design mode's overlay
            grid.GridLinesPrefab = Resources.Load<GameObject>("gui/GridLines");
            grid.GridValidationPrefab = Resources.Load<GameObject>("gui/GridValidation");
            var roads = city.GetComponent<RoadManager>();   // the road's selection and drawing tiles
            roads.selectionBorderPrefab = roads.drawTilePrefab = Resources.Load<GameObject>("gui/RoadDrawTile");
            Activate(city);
        }

        // The FTUEs that the game's code starts by name.
        static readonly string[] FTUETemplates =
        {
            "FTUELevel_1", "FTUELevel_2", "FTUERubies", "FTUERaid1Start", "FTUERewards", "FTUECity", "ContextualFTUEDefaultCampaignStart",
            "ContextualFTUERankUp", "ContextualFTUEDustAwarded", "ContextualFTUEPromotion", "ContextualFTUEBuildingCrafting",
            "ContextualFTUEBuildingResearch", "ContextualFTUEGuildOwnerIntro", "ContextualFTUEGuildResearchIntro",
            "ContextualFTUEGuildResearchSelected", "ContextualFTUEGuildBoss", "ContextualFTUEGRTAwarded",
        };

        // A root object of the scene; an inactive one gets its serialized fields before Awake (Activate), as Unity
        // loads a scene.
        static GameObject SceneObject(string name, string tag = null, bool active = true)
        {
            var go = new GameObject(name) { tag = tag };
            go.SetActive(active);
            return go;
        }

        // The battle's result FSM: BattleManager's global events of the battle's end enter the state whose
        // VictoryBadgeAction reports the victory or defeat.
        static void ResultFsm(HutongGames.PlayMaker.Fsm fsm)
        {
            HutongGames.PlayMaker.FsmState State(string name, bool victory) => new HutongGames.PlayMaker.FsmState(fsm)
                { Name = name, Actions = new[] { new HutongGames.PlayMaker.Actions.VictoryBadgeAction { victory = victory } } };
            fsm.Name = "BattleResult";
            fsm.States = new[] { State("Victory", true), State("Defeat", false) };
            fsm.GlobalTransitions["WIN_OBJECTIVE_COMPLETE"] = "Victory";
            fsm.GlobalTransitions["WIN_OBJECTIVE_INCOMPLETE"] = "Defeat";
        }

        static void Activate(Component c) => c.gameObject.SetActive(true);

        static Camera MainCamera(string name) => SceneObject(name, "MainCamera").AddComponent<Camera>();

        // The scene the start opened: "start_game", or the one named on the command line, as the editor plays the
        // scene that is open.
        public static string Opened { get; private set; } = "start_game";

        // A fresh engine with the scene table, the start scene (or the named one) queued (it loads on the next frame).
        public static void Boot(string scene = "start_game")
        {
            Engine.Reset();
            RegisterScenes();
            SceneManager.LoadScene(Opened = scene);
        }

        public static string ActiveScene => SceneManager.GetActiveScene().name;

        // The game has reached its scene: the city or a battle made ready by its controller
        // (UltraLoadManager.NotifySceneReady), or a battle that opens on the tutorial's cutscene once the loader shows
        // "tap to continue" over the loaded scene (it waits for the player).
        // A developers' scene opened by name has arrived in its working state (Ready).
        public static bool Arrived
        {
            get
            {
                if (Opened != "start_game") return ActiveScene == Opened && Ready;
                if (ActiveScene != "user_city" && ActiveScene != "assault") return false;
                var manager = UnityEngine.Object.FindObjectOfType<UltraLoadManager>();
                var loader = UnityEngine.Object.FindObjectOfType<SceneLoaderWidget>();
                bool waitsForTap = loader != null && loader.tapToExit && loader.tapToContinueText.gameObject.activeInHierarchy;
                return manager != null && manager.ApplicationLoadComplete || ActiveScene == "assault" && waitsForTap;
            }
        }

        // A developers' scene is ready: the level editor shows the city, the admin dialog is hosted by its scene, the arena
        // sandbox's wave is out (its five units, on the spawner's layer); the serializer, once loaded, waits for its
        // export button.
        static bool Ready => Opened switch
        {
            "level_editor" => UnityEngine.Object.FindObjectOfType<EditLevelSceneController>().cityLoaded,
            "parse_admin" => UnityEngine.Object.FindObjectOfType<ParseAdminSceneController>().adminDialog.isAdminScene,
            "arena" => UnityEngine.Object.FindObjectOfType<ArenaSceneController>() is var arena
                && UnityEngine.Object.FindObjectsOfType<UnitStats>().Count(u => u.gameObject.layer == arena.spawner.gameLayer) == 5,
            _ => true,
        };

        // Steps frames until the game arrives or the limit, logging each scene that loads; true when it arrived.
        public static bool RunUntilArrived(int maxFrames)
        {
            string scene = null;
            for (int frame = 0; frame < maxFrames && !Arrived; frame++)
            {
                Engine.Step();
                if (ActiveScene != scene) Engine.Log("START: scene '" + (scene = ActiveScene) + "' loaded at frame " + Time.frameCount);
            }
            return Arrived;
        }

        public static int Main(string[] args)
        {
            int frames = int.TryParse(Environment.GetEnvironmentVariable("START_FRAMES"), out int f) && f > 0 ? f : 20000;
            Boot(args.Length > 0 ? args[0] : "start_game");
            bool arrived = RunUntilArrived(frames);
            Console.WriteLine(arrived
                ? "START: reached '" + ActiveScene + "' at frame " + Time.frameCount
                : "START: did not reach its scene in " + frames + " frames (active scene '" + ActiveScene + "')");
            return arrived ? 0 : 1;
        }
    }
}
