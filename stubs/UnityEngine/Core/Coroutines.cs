// Stand-in for the Unity engine: the yield instructions (WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate),
// Coroutine and AsyncOperation. UnityEngine.StandIn.Engine resumes coroutines on its frame loop.
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal const int Next = 0, Seconds = 1, EndOfFrame = 2, Fixed = 3, Child = 4, Async = 5;
        internal MonoBehaviour m_owner;
        internal System.Collections.IEnumerator m_routine;
        internal string m_method;
        internal bool m_done;
        internal int m_kind, m_frame, m_phase;
        internal float m_until;
        internal AsyncOperation m_async;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
        internal Coroutine() { }
    }

    // Done when the engine (or the stand-in that made it) completes it.
    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_done;

        public bool isDone => m_done;
        public float progress => m_progress;
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() { m_progress = 1f; m_done = true; }
    }
}
