/*
 * Startup steps shared by all scene controllers. Awake sets up logging, records the launched
 * scene, then sets up quality, input and UI, in that order. Start applies stored settings and
 * resets time scales. Subclasses override any step and call the base.
 */
using UnityEngine;
using Jallatro;
using Jallatro.Utils;

public class BaseSceneController : MonoBehaviour
{
    public virtual void LogBreadcrumb()
    {
        MonoBehaviourSingleton<LogManager>.instance.Breadcrumb(GetType().Name + ":Awake");
    }

    public GameObject GetCityGameObject()
    {
        return GameHelper.GetCityGameObject();
    }

    protected virtual void Awake()
    {
		MonoBehaviourSingleton<LogManager>.instance.Init();
		// Logging is initialized before the first breadcrumb is written.
		LogBreadcrumb();

		// The scene is recorded here, so later checks of the launched controller type, such as
		// startGameFlow, depend on this step.
		MonoBehaviourSingleton<SessionManager>.instance.SetLaunchedScene(this);

        InitializeQualitySettings();
        InitializeInput();
        InitializeUI();

        MonoBehaviourSingleton<SessionManager>.instance.PlayStarts();
    }

    public virtual void Start()
    {        
        // The FPS counter and mute are read from local storage with false as the default, so
        // neither is applied unless it was stored as true.
        if (LocalStorage.Get(LocalStorageConstants.FPS_COUNTER, false))
        {
            GameHelper.GetGameManager().AddComponent<graphics.FPSCounter>();    
        }

        bool isMuted = LocalStorage.Get(LocalStorageConstants.MUTED, false);
        if (isMuted)
        {
            MonoBehaviourSingleton<UltraSoundManager>.instance.MuteAll();
        }

        // RESET ALL TIMESCALES IN CASE WE'VE GONE BACK TO MAIN MENU WHILE A TIMESCALE WAS ACTIVELY CHANGED...
        MonoBehaviourSingleton<TimeScaleManager>.instance.ResetAllGameTimeScales();
    }

    #region Input

    protected virtual void InitializeQualitySettings()
    {
        // CHECK CURRENT DEVICE AND LOWER QUALITY IF NEEDED
        QualitySettingsUtil.DetectQualitySettings();

        // INCREASE SHADOW RENDER DISTANCE
        QualitySettings.shadowDistance = 140f;
    }

    protected virtual void InitializeInput()
    {
        // The mouse is created only for non-mobile controls, and the null checks keep repeat calls
        // from adding duplicates.
        if (!GameUtil.IsUsingMobileControls() && m_mouse == null)
        {
            m_mouse = UltraAssetManager.Instantiate("input/UltraMouse").GetComponent<UltraMouse>();
        }

        if (m_keyboardShortcuts == null)
        {
            m_keyboardShortcuts = gameObject.AddComponent<KeyboardShortcuts>();
        }
    }
    #endregion

    #region UI

    protected virtual void InitializeUI()
    {
        UltraAssetManager.Instantiate("gui/UI");
    }

    #endregion	

	/// <summary>
	/// True only when this session was launched from the StartGameScene controller, meaning the
	/// normal game flow rather than a directly opened scene.
	/// </summary>
	public bool startGameFlow
	{
		get { return typeof(StartGameSceneController) == SessionManager.instance.launchedSceneControllerType; }
	}

    public UltraMouse mouse
    {
        get { return m_mouse; }
    }

    protected UltraMouse m_mouse;
    protected KeyboardShortcuts m_keyboardShortcuts;
	
    protected virtual void OnDestroy()
    {
        MonoBehaviourSingleton<MaterialManager>.instance.CleanUp();
    }
}
