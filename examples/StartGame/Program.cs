// The start: does what Unity would do for the game and no more. It holds the scene table (each scene's root objects,
// with the components and serialized fields their controllers need), loads the start scene and runs the player loop
// until the game's own start-up chain reaches its scene (the tutorial battle or the user's city) or a frame limit
// (env START_FRAMES, default 20000), printing the log. Exit code 0 when it arrived, 1 otherwise.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace StartGame
{
    public static class Host
    {
        // The scene table, in build order: "start_game" is index 0.
        public static void RegisterScenes()
        {
            // The start: the object with GameConfigInitializer (found by FindObjectOfType) and the game manager, whose
            // transaction log level shows each server call in the log.
            Engine.RegisterScene("start_game", () =>
            {
                SceneObject("GameConfigInitializer").AddComponent<GameConfigInitializer>();
                var start = SceneObject("GameManager", "game_manager", false).AddComponent<StartGameSceneController>();
                start.transactionManagerDebugLogLevel = LogType.Log;
                Activate(start);
            });
            // The city: its camera rig (zoom and rotation, the controller's `cam`) and the controller with the
            // components its RequireComponent names (added with it).
            Engine.RegisterScene("user_city", () =>
            {
                var camera = MainCamera("Main Camera");
                camera.gameObject.AddComponent<DampCameraZoom>();
                camera.gameObject.AddComponent<SlerpCameraRotate>();
                var city = SceneObject("GameManager", "game_manager", false).AddComponent<UserCitySceneController>();
                city.cam = camera;
                var grid = city.GetComponent<GridSystemManager>();   // design mode's overlay
                grid.GridLinesPrefab = Resources.Load<GameObject>("gui/GridLines");
                grid.GridValidationPrefab = Resources.Load<GameObject>("gui/GridValidation");
                var roads = city.GetComponent<RoadManager>();   // the road's selection and drawing tiles
                roads.selectionBorderPrefab = roads.drawTilePrefab = Resources.Load<GameObject>("gui/RoadDrawTile");
                Activate(city);
            });
            // The battle: its camera rig "_camera" (HeroControls finds its SNCameraController by that name), the
            // BattleManager and SwapHero it holds ("_hero": BattleManager finds the hero controls SwapHero adds to it by that
            // name), the city object, the guild boss, the battle's result FSM and the controller with its RequireComponents.
            Engine.RegisterScene("assault", () =>
            {
                MainCamera("_camera").gameObject.AddComponent<SNCameraController>();
                SceneObject("BattleManager").AddComponent<BattleManager>();
                SceneObject("_hero").AddComponent<SwapHero>();
                SceneObject("City", "user_city");   // where units spawned from plots live (GameHelper.GetCityGameObject)
                SceneObject("GuildBoss").AddComponent<GuildBoss>();
                ResultFsm(SceneObject("BattleResult").AddComponent<PlayMakerFSM>().Fsm);
                SceneObject("GameManager", "game_manager").AddComponent<AssaultSceneController>();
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
        }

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

        // A fresh engine with the scene table, the start scene queued (it loads on the next frame).
        public static void Boot()
        {
            Engine.Reset();
            RegisterScenes();
            SceneManager.LoadScene("start_game");
        }

        public static string ActiveScene => SceneManager.GetActiveScene().name;

        // The game has reached its scene: the city or a battle made ready by its controller
        // (UltraLoadManager.NotifySceneReady), or a battle that opens on the tutorial's cutscene once the loader shows
        // "tap to continue" over the loaded scene (it waits for the player).
        public static bool Arrived
        {
            get
            {
                if (ActiveScene != "user_city" && ActiveScene != "assault") return false;
                var manager = UnityEngine.Object.FindObjectOfType<UltraLoadManager>();
                var loader = UnityEngine.Object.FindObjectOfType<SceneLoaderWidget>();
                bool waitsForTap = loader != null && loader.tapToExit && loader.tapToContinueText.gameObject.activeInHierarchy;
                return manager != null && manager.ApplicationLoadComplete || ActiveScene == "assault" && waitsForTap;
            }
        }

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

        public static int Main()
        {
            int frames = int.TryParse(Environment.GetEnvironmentVariable("START_FRAMES"), out int f) && f > 0 ? f : 20000;
            Boot();
            bool arrived = RunUntilArrived(frames);
            Console.WriteLine(arrived
                ? "START: reached '" + ActiveScene + "' at frame " + Time.frameCount
                : "START: did not reach its scene in " + frames + " frames (active scene '" + ActiveScene + "')");
            return arrived ? 0 : 1;
        }
    }
}
