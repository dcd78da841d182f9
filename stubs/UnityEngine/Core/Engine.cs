// Stand-in for the Unity engine's player loop: not a Unity API. The host (the start program and the tests) drives
// frames with Engine.Step/Run at a fixed time step, pauses and resumes the application (Pause), holds the scene table
// (RegisterScene) and resets all engine state between tests (Reset). Each frame: scene loads (then OnLevelWasLoaded),
// Start, FixedUpdate (once per frame), WaitForFixedUpdate, Update, animation events, physics triggers, Invoke, coroutines
// (null, WaitForSeconds, nested, AsyncOperation), LateUpdate, WaitForEndOfFrame, then pending Destroy calls. Host code
// run with Do (the player's input) ends as a frame's input does: the WaitForEndOfFrame that it starts resumes after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        public static float FrameTime { get; set; } = 1f / 30f;
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Where Debug output goes; the console by default.
        public static Action<string> Log { get; set; } = Console.WriteLine;
        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
        static readonly List<SceneLoad> s_loads = new List<SceneLoad>();
        static int s_activeScene;
        class SceneLoad { public int index; public bool additive; public AsyncOperation op; }

        // The scene table: the build index of a scene is its place in registration order.
        public static void RegisterScene(string name, Action build)
        {
            int i = s_scenes.FindIndex(s => s.Key == name);
            if (i >= 0) s_scenes[i] = new KeyValuePair<string, Action>(name, build);
            else s_scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

        public static void Step() => OnMainLoop(Frame);

        // The device sends the application to the background (paused) and back: each active behaviour gets
        // OnApplicationPause(paused), run as a coroutine where it is one.
        public static void Pause(bool paused) => Do(() =>
        {
            foreach (var b in s_behaviours.ToArray())
                if (!b.m_destroyed && b.m_awoken && b.m_enabled && b.m_gameObject.activeInHierarchy
                    && Call(b, FindMethod(b.GetType(), "OnApplicationPause", typeof(bool)), paused) is System.Collections.IEnumerator routine)
                    StartCoroutine(b, routine, null);
        });

        // Runs host code (a test's call into the game, the player's hand) as a frame's input runs: the coroutines that it
        // leaves waiting for the end of the frame resume after it.
        public static void Do(Action action) => OnMainLoop(() =>
        {
            int phase = ++s_phase;
            action();
            Resume(c => c.m_kind == Coroutine.EndOfFrame && c.m_phase >= phase);
        });

        // Runs a frame or host code on the main loop's task scheduler, so that a ContinueWith on a finished Task (the
        // Parse SDK's callbacks) runs at once on this thread, not on the pool.
        static void OnMainLoop(Action action)
        {
            if (TaskScheduler.Current == s_mainLoop) { action(); return; }
            var task = new Task(action);
            task.RunSynchronously(s_mainLoop);
            if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
        }

        sealed class MainLoopScheduler : TaskScheduler
        {
            protected override void QueueTask(Task task) => TryExecuteTask(task);
            protected override bool TryExecuteTaskInline(Task task, bool queued) => TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();
        }
        static readonly MainLoopScheduler s_mainLoop = new MainLoopScheduler();

        static void Frame()
        {
            Time.Advance(FrameTime);
            LoadPendingScenes();
            RunStarts();
            foreach (var b in s_behaviours.ToArray()) if (Runs(b)) Call(b, Messages(b).FixedUpdate);
            Resume(c => c.m_kind == Coroutine.Fixed && c.m_frame < Time.frameCount);
            foreach (var b in s_behaviours.ToArray()) if (Runs(b)) Call(b, Messages(b).Update);
            Animator.Advance(Time.deltaTime);
            Physics.SimulateTriggers();
            RunInvokes();
            Resume(c => c.m_frame < Time.frameCount && (c.m_kind == Coroutine.Next
                || (c.m_kind == Coroutine.Seconds && Time.time >= c.m_until)
                || (c.m_kind == Coroutine.Async && c.m_async.isDone)));
            foreach (var b in s_behaviours.ToArray()) if (Runs(b)) Call(b, Messages(b).LateUpdate);
            Resume(c => c.m_kind == Coroutine.EndOfFrame);
            RunDestroys();
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static bool Runs(MonoBehaviour b) => !b.m_destroyed && b.m_started && b.m_enabled && b.m_gameObject.activeInHierarchy;

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (var b in s_behaviours.ToArray())
                {
                    if (b.m_started || b.m_destroyed || !b.m_awoken || !b.m_enabled || !b.m_gameObject.activeInHierarchy) continue;
                    b.m_started = any = true;
                    if (Call(b, Messages(b).Start) is System.Collections.IEnumerator routine) StartCoroutine(b, routine, null);
                }
                if (!any) return;
            }
        }

        // Destroys every object (no script messages), forgets loaded resources (the localization table too) and pending
        // work (Loom's queue too), clears PlayerPrefs (memory and file), resets Time, Random and the active scene. The
        // scene table stays.
        public static void Reset()
        {
            foreach (var go in s_objects) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
            s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_pendingDestroy.Clear(); s_loads.Clear();
            ClearResources();
            Loom.Clear();
            EasyTouch.Clear();
            Animator.Clear();
            Physics.Clear();
            Localization.Reset();
            s_activeScene = 0;
            QuitRequested = false;
            Application.ResetLogHandlers();
            PlayerPrefs.Reset();
            Time.Reset();
            Input.ResetKeys();
            Random.seed = 0;
        }

        // scenes
        internal static Scene ActiveScene => new Scene(s_activeScene, s_activeScene >= 0 && s_activeScene < s_scenes.Count ? s_scenes[s_activeScene].Key : "");

        internal static AsyncOperation QueueSceneLoad(string name, int index, bool additive)
        {
            if (name != null) index = s_scenes.FindIndex(s => s.Key == name);
            if (index < 0 || index >= s_scenes.Count)
            {
                Debug.LogError("Scene '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var load = new SceneLoad { index = index, additive = additive, op = new AsyncOperation() };
            s_loads.Add(load);
            return load.op;
        }

        static void LoadPendingScenes()
        {
            while (s_loads.Count > 0)
            {
                var load = s_loads[0];
                if (!load.op.allowSceneActivation) { load.op.m_progress = 0.9f; return; }
                s_loads.RemoveAt(0);
                if (!load.additive)
                {
                    foreach (var go in s_objects.ToArray())
                        if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_keep) DestroyNow(go);
                    s_activeScene = load.index;
                    Time.s_levelLoadTime = Time.time;
                }
                try { s_scenes[load.index].Value?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                load.op.Complete();
                foreach (var b in s_behaviours.ToArray())
                    if (!b.m_destroyed && b.m_enabled && b.m_gameObject.activeInHierarchy) Call(b, Messages(b).OnLevelWasLoaded, load.index);
            }
        }
    }
}
