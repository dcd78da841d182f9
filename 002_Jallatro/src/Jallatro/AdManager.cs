/*
 * Wraps the Supersonic rewarded-video SDK. Initialize starts the agent and, only on iOS or
 * Android, initializes rewarded video with the app key from config. PlayVideoAd shows an ad and
 * stores a completion callback. The SDK's rewarded event sets a success flag, and the closed event
 * reports that flag to the callback, then resets both.
 */
using Supersonic;
using Jallatro.Helpers;

namespace Jallatro
{
public class AdManager : MonoBehaviourSingleton<AdManager> 
{	
	public delegate void RewardVideoViewComplete(bool success);
	private RewardVideoViewComplete m_callback;


	/// <summary>
	/// True only after rewarded video was initialized on a mobile platform with a non-empty app
	/// key.
	/// </summary>
	public bool initialized {get; private set;}

    /// <summary>
    /// Set by the rewarded event and read when the ad closes, so the callback learns whether the
    /// reward was granted before the close.
    /// </summary>
    bool m_rewardVideoSuccessful;

	void Awake () 
	{
		DontDestroyOnLoad(gameObject);
	}

	public void Initialize()
	{
		Agent.start();

		string deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;

        // Other platforms only start the agent and leave initialized false.
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
		{
            // Reads config path supersonic, then the platform name (e.g. "IPhonePlayer" or
            // "Android"), then appKey.
            string appKey = (string)ConfigManager.GetInstance()["supersonic"][UnityEngine.Application.platform.ToString()]["appKey"];
			if (!string.IsNullOrEmpty(appKey))
			{
                Agent.initRewardedVideo(appKey, deviceId);
                initialized = true;
			}
		}
	}
	
	// Unity MonoBehavior Methods
	void OnEnable()
	{
		// Handlers are attached while the component is enabled and removed in OnDisable, so SDK
		// events are not handled while it is disabled.
		SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
		SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent; 
		SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
		SupersonicEvents.onVideoStartEvent += VideoStartEvent;
		SupersonicEvents.onVideoEndEvent += VideoEndEvent;
	}

	void OnDisable()
	{
		SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
		SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
		SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent; 
		SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
		SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
		SupersonicEvents.onVideoEndEvent -= VideoEndEvent;
	}


	// Rewarded Videos
	void RewardedVideoInitSuccessEvent()
	{
	}

	void RewardedVideoInitFailEvent(SupersonicError error)
	{
	}

	void RewardedVideoAdOpenedEvent()
	{
	}

	void RewardedVideoAdClosedEvent()
	{
        // The callback gets true only if the rewarded event fired before the close, and false
        // otherwise.
        if (m_callback != null && m_rewardVideoSuccessful)
        {
            m_callback(true);
        }
        else if (m_callback != null && !m_rewardVideoSuccessful)
        {
            m_callback(false);
        }

        // Reset so the next ad starts unrewarded and an old callback is not called again.
        m_rewardVideoSuccessful = false;
        
        m_callback = null;
	}

	void VideoAvailabilityChangedEvent(bool available)
	{
	}

	void VideoStartEvent()
	{
	}

	void VideoEndEvent()
	{
	}

	void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
	{
        // Records the reward time as a server-time metadata timer.
        UserHelper.instance.SetMetadataTimer("LastViewedRewardAd", TimeHelper.instance.serverTime, true);
        m_rewardVideoSuccessful = true;

        AnalyticsHelper.TrackNavAction("Reward Video Completed", GetType().ToString(), string.Empty, "impression", string.Empty);
        AnalyticsHelper.TrackAdEndedEvent("double_rewards", "incentivized", "double_rewards");
    }



	public void PlayVideoAd(RewardVideoViewComplete callback = null)
	{
        AnalyticsHelper.TrackAdStartEvent(true, "incentivized", "double_rewards");
		Agent.showRewardedVideo();

		// A null callback leaves any earlier stored callback in place.
		if (callback != null)
		{
            m_callback = callback;
		}
	}

    /// <summary>
    /// Determines if the cooldown to play the video ad is over yet
    /// </summary>
    public bool CanPlayVideoAd()
	{      
        // Depends only on the cooldown, not on whether an ad is loaded; IsVideoAdAvailable checks
        // that separately.
        return !AdHelper.instance.isCooldownActive();
	}

    /// <summary>
    /// Tells us that an ad is available
    /// </summary>
    public bool IsVideoAdAvailable()
    {
        return Agent.isRewardedVideoAvailable();
    }
}
}
