// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent (runtime listeners only, called in order).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Listeners sit in one list and are called in the order they were added, over a copy of the
    /// list, so adding or removing a listener during Invoke takes effect from the next call.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        public void RemoveAllListeners() => m_listeners.Clear();
        internal void Add(Delegate call) { if (call != null) m_listeners.Add(call); }
        internal void Remove(Delegate call) { int i = m_listeners.LastIndexOf(call); if (i >= 0) m_listeners.RemoveAt(i); }
        // A copy made by Instantiate: no runtime listeners (as in Unity).
        internal UnityEventBase CloneEmpty() => (UnityEventBase)Activator.CreateInstance(GetType(), true);
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in m_listeners.ToArray()) a(); }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in m_listeners.ToArray()) a(arg0); }
    }
}
