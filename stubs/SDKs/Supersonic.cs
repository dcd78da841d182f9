// Stand-in for the Supersonic (IronSource) rewarded-video ads SDK: no network, so no ad is ever available; the events
// exist but are never raised.
using System;
using UnityEngine;

namespace Supersonic
{
    public static class Agent
    {
        public static void start() { }
        public static void initRewardedVideo(string appKey, string userId) { }
        public static bool isRewardedVideoAvailable() { return false; }
        public static void showRewardedVideo() { }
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
}

public class SupersonicError
{
}

public class SupersonicPlacement
{
}
