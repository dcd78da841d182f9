// Stand-in for the community "Loom" script (main-thread dispatcher): any thread may queue an action; the Loom object's
// Update runs the queued actions on the main loop. Loom.Current creates the "Loom" object when it is first needed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
    static Loom current;
    static readonly List<Action> queued = new List<Action>();

    public static Loom Current
    {
        get
        {
            if (current == null)
            {
                GameObject go = new GameObject("Loom");
                current = go.AddComponent<Loom>();
                DontDestroyOnLoad(go);
            }
            return current;
        }
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (queued) queued.Add(action);
    }

    // Pending work of the main loop: dropped when the engine is reset (UnityEngine.StandIn.Engine.Reset).
    internal static void Clear()
    {
        lock (queued) queued.Clear();
    }

    void Awake()
    {
        if (current == null) current = this;
    }

    void Update()
    {
        Action[] run;
        lock (queued)
        {
            if (queued.Count == 0) return;
            run = queued.ToArray();
            queued.Clear();
        }
        foreach (Action action in run) action();
    }
}
