// Replacement for the community "Advanced C# Messenger" script: a global string-keyed event bus.
// It is compiled into the game's assembly (as Unity would compile it beside the scripts), because it uses the game's own
// Callback delegates (Callback.cs, Callback_1.cs, Callback_2.cs).
using System;
using System.Collections.Generic;

public static class Messenger
{
    static readonly Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public static bool HasListener(string eventType) { return eventTable.ContainsKey(eventType); }

    // Removes every listener (as the script's Cleanup does).
    public static void Cleanup() { eventTable.Clear(); }

    public static void AddListener(string eventType, Callback handler) { Add(eventType, handler); }
    public static void AddListener<T>(string eventType, Callback<T> handler) { Add(eventType, handler); }
    public static void AddListener<T, U>(string eventType, Callback<T, U> handler) { Add(eventType, handler); }

    public static void RemoveListener(string eventType, Callback handler) { Remove(eventType, handler); }
    public static void RemoveListener<T>(string eventType, Callback<T> handler) { Remove(eventType, handler); }
    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler) { Remove(eventType, handler); }

    public static void Broadcast(string eventType)
    {
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d)) ((Callback)d)();
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d)) ((Callback<T>)d)(arg1);
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d)) ((Callback<T, U>)d)(arg1, arg2);
    }

    static void Add(string eventType, Delegate handler)
    {
        Delegate d;
        eventTable[eventType] = eventTable.TryGetValue(eventType, out d) ? Delegate.Combine(d, handler) : handler;
    }

    static void Remove(string eventType, Delegate handler)
    {
        Delegate d;
        if (!eventTable.TryGetValue(eventType, out d)) return;
        d = Delegate.Remove(d, handler);
        if (d == null) eventTable.Remove(eventType);
        else eventTable[eventType] = d;
    }
}
