// Stand-in for the Supersonic (IronSource) rewarded-video ads SDK: no ad network, and no real ad plays. A rewarded video
// is available once the game has called initRewardedVideo and the host has made one available
// (Agent.MakeRewardedVideoAvailable). showRewardedVideo then plays it at once and uses it up: as the SDK does on a
// device, it raises the ad opened, rewarded and closed events on a later frame (through Loom). No other event is raised.
using System;
using UnityEngine;

namespace Supersonic
{
    public static class Agent
    {
        static bool s_initialized, s_available;

        /// <summary>The host's hook: the ad network has a rewarded video for the player.</summary>
        public static void MakeRewardedVideoAvailable() { s_available = true; }

        public static void start() { }
        public static void initRewardedVideo(string appKey, string userId) { s_initialized = true; }
        public static bool isRewardedVideoAvailable() { return s_initialized && s_available; }

        public static void showRewardedVideo()
        {
            if (!isRewardedVideoAvailable()) return;
            s_available = false;
            Loom runner = Loom.Current;   // makes sure the object that runs the queue exists
            Loom.QueueOnMainThread(SupersonicEvents.PlayRewardedVideo);
        }

        public static void onPause() { }
        public static void onResume() { }
    }
}

public class SupersonicEvents : MonoBehaviour
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
    public static event Action onVideoStartEvent;
    public static event Action onVideoEndEvent;

    // The video watched to its end: opened, rewarded, closed.
    internal static void PlayRewardedVideo()
    {
        onRewardedVideoAdOpenedEvent?.Invoke();
        onRewardedVideoAdRewardedEvent?.Invoke(new SupersonicPlacement());
        onRewardedVideoAdClosedEvent?.Invoke();
    }
}

public class SupersonicError
{
}

public class SupersonicPlacement
{
}
