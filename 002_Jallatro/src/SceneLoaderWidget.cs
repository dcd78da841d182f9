/*
 * Runs a loading screen. On enable it picks a SceneEntry by comparing the load manager's scene
 * hashes (or the active scene name, or the "default" entry) and uses it to set up the background,
 * the tip or controls panel, and the build-info panel. Callers then drive it. ShowLoadingPanel and
 * UpdateLoadingPanel show progress. The ShowFTUE panel methods make tap-to-continue interactable.
 * ShowBlockMessagePanel replaces loading with a message whose action button opens an update URL or
 * restarts the session. OnEnable must run before ShowLoadingPanel, because the fill colour comes
 * from the layout it selects. One tap-to-exit callback can be registered and fires once.
 */
using System;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Parse;

public class SceneLoaderWidget : MonoBehaviour
{
    // Entries for specific scenes that require or prefer certain configurations.
    [Serializable]
    public class SceneEntry
    {
        /// <summary>
        /// Matched through GetHashCode against the load manager's hashes, or by plain name when
        /// both hashes are 0; the entry named "default" is the fallback.
        /// </summary>
        public string sceneName;
        public Sprite fixedBackgroundImage;
        public bool showTip;
        public Sprite tipArtImage;
        public Sprite tipDecalImage;
        public bool showBuildInfo;
        /// <summary>
        /// Applied to the progress bar fill by ShowLoadingPanel when the bar is shown.
        /// </summary>
        public Color loadingFillColor = Color.cyan;
    }

    /// <summary>
    /// True only when the button exists and is interactable; OnEnable clears this and the ShowFTUE
    /// panel methods set it.
    /// </summary>
    public bool tapToExit
    {
        get { return tapToContinueButton != null ? tapToContinueButton.interactable : false; }
    }

    public GameObject fixedBackgroundPanel;
    public Image fixedBackgroundImage;

    public GameObject ftueCloudsPanel;
    public GameObject ftueValeriaPanel;
    public GameObject controlsPanel;
    public GameObject alertPanel;

    public GameObject tipPanel;
    public Image tipArtImage;
    public Image tipDecalImage;
    public Text tipText;
    public Text tipTitleText;
    public Image tipTitleBackground;

    public GameObject buildInfoPanel;
    public Text buildInfoText;

    public GameObject loadingPanel;
    public ProgressBarBehaviour loadingBar;
    public Text loadingText;
    public GameObject loadingSpinner;
    public Text tapToContinueText;

    public GameObject blockMessagePanel;
    public Text blockMessageText;
    public Text blockMessageURL;
    public Text blockActionButtonText;

    public Button xpromoButton;
    public Button tapToContinueButton;

    public Image guestScreenReference;

    public SceneEntry[] entries;

    /// <summary>
    /// Chosen in OnEnable. It stays null when nothing matches and there is no "default" entry;
    /// OnEnable then skips all panel setup and ShowLoadingPanel skips the fill colour.
    /// </summary>
    private SceneEntry m_preferredLayout = null;
    /// <summary>
    /// Stored by ShowBlockMessagePanel; an empty or null value makes the action button restart the
    /// session instead of opening a URL.
    /// </summary>
    private string m_prelaunchUpdateUrl = null;
    /// <summary>
    /// Holds at most one callback, which is cleared after it runs.
    /// </summary>
    private UnityEngine.Events.UnityAction m_tapToExitCallback = null;


    void Awake()
    {
        gameObject.tag = "ultra_scene_loader";
    }

    /// <summary>
    /// The guest image is shown only by ShowBlockMessagePanel and is hidden again here, so it does
    /// not carry over into the next enable.
    /// </summary>
    void OnDisable()
    {
        if (guestScreenReference != null && guestScreenReference.gameObject.activeInHierarchy)
            guestScreenReference.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Tap-to-continue stays locked until a ShowFTUE panel method unlocks it;
        // UpdateLoadingPanel also waits for this before it shows the continue text.
        if (tapToContinueButton != null)
            tapToContinueButton.interactable = false;

        if (xpromoButton != null)
            xpromoButton.gameObject.SetActive(false);

        alertPanel.SetActive(false);

        // Every panel toggle below depends on this lookup; with no layout, only the button and
        // alert resets above take effect.
        SetPreferredLayout();

        if (m_preferredLayout != null)
        {
            // handle fixed bg image
            if (m_preferredLayout.fixedBackgroundImage != null)
            {
                fixedBackgroundImage.sprite = m_preferredLayout.fixedBackgroundImage;
                fixedBackgroundPanel.SetActive(true);
            }
            else
            {
                fixedBackgroundPanel.SetActive(false);
            }

            ftueCloudsPanel.SetActive(false);
            ftueValeriaPanel.SetActive(false);

            // handle tip/controls panel
            if (m_preferredLayout.showTip)
            {
                // While basic FTUEs remain, the controls panel replaces the tip. When showTip is
                // false, neither panel is touched here.
                if (ShouldShowMobileControls())
                {
                    controlsPanel.SetActive(true);
                    tipPanel.SetActive(false);
                }
                else
                {
                    PopulateTipPanel();
                    tipPanel.SetActive(true);
                    controlsPanel.SetActive(false);
                }
            }

            if (m_preferredLayout.showBuildInfo)
            {
                PopulateBuildInfoPanel();
                buildInfoPanel.SetActive(true);
            }
            else
            {
                buildInfoPanel.SetActive(false);
            }

            // Both start hidden; ShowLoadingPanel and ShowBlockMessagePanel decide which one
            // appears.
            loadingPanel.SetActive(false);
            blockMessagePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Later matching entries overwrite earlier ones, so the last match wins, and "default" is used
    /// only when nothing matched. Example: entries [default, Battle] with a LoadingSceneHash equal
    /// to "Battle".GetHashCode() selects Battle. Because of the else-if, an entry named "default"
    /// that matches a hash counts as the preferred entry.
    /// </summary>
    private void SetPreferredLayout()
    {
        // find the entry that matches the loading scene name

        SceneEntry defaultEntry = null;
        SceneEntry preferredEntry = null;

        int hash = MonoBehaviourSingleton<UltraLoadManager>.instance.LoadingSceneHash;
        int indeterminateHash = MonoBehaviourSingleton<UltraLoadManager>.instance.IndeterminateLoadingHash;

        for (int i = 0; i < entries.Length; ++i)
        {
            SceneEntry entry = entries[i];

            if ((hash != 0 && entry.sceneName.GetHashCode() == hash) ||
               ( indeterminateHash != 0 && entry.sceneName.GetHashCode() == indeterminateHash))
            {
                preferredEntry = entry;
            }
            else if(hash == 0 && indeterminateHash == 0 && entry.sceneName.Equals(SceneManager.GetActiveScene().name))
            {
                preferredEntry = entry;
            }
            else if (entry.sceneName.Equals("default"))
            {
                defaultEntry = entry;
            }
        }

        m_preferredLayout = preferredEntry != null ? preferredEntry : defaultEntry;
    }

    private void PopulateTipPanel()
    {
        // set up the tip images
        if (m_preferredLayout.tipArtImage != null)
        {
            tipArtImage.sprite = m_preferredLayout.tipArtImage;
            tipArtImage.gameObject.SetActive(true);
        }
        else
        {
            tipArtImage.gameObject.SetActive(false);
        }

        if (m_preferredLayout.tipDecalImage != null)
        {
            tipDecalImage.sprite = m_preferredLayout.tipDecalImage;
            tipDecalImage.gameObject.SetActive(true);
        }
        else
        {
            tipDecalImage.gameObject.SetActive(false);
        }

        // handle showing the right tips, on pvp scenes show PvP tips, else show the generic
        string tip = string.Empty;
        // The battle hints apply only when the user manager and its battle manifest exist and the
        // battle has not ended.
        bool display_pvp_hint = (MonoBehaviourSingleton<UserManager>.instance != null && MonoBehaviourSingleton<UserManager>.instance.battleManifest != null && !MonoBehaviourSingleton<UserManager>.instance.battleManifest.hasBattleEnded);
        if (display_pvp_hint)
        {
            if (MonoBehaviourSingleton<UserManager>.instance.battleManifest.isGuildBossBattle)
            {
                // Rotating hint: read the stored index (default 1), go back to 1 when that key
                // does not exist, show it, then store index + 1. Example: stored 4 with no
                // "guild_boss_hint_4" shows hint 1 and stores 2.
                int hintIndex = LocalStorage.Get(LocalStorageConstants.HINT_INDEX_GUILD_BOSS, 1);
                if(!Localization.Exists("guild_boss_hint_"+hintIndex))
                {
                    hintIndex = 1;
                }
                tip = Localization.Get("guild_boss_hint_"+hintIndex);
                ++hintIndex;
                LocalStorage.Set(LocalStorageConstants.HINT_INDEX_GUILD_BOSS, hintIndex, true);
            }
            else if(!string.IsNullOrEmpty(MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignName))
            {
                // Campaign hints come from the campaign name and level and do not rotate; a
                // missing key leaves the tip empty, so the generic hint below is used.
                int level = MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignLevel;
                string hint_key = MonoBehaviourSingleton<UserManager>.instance.battleManifest.campaignName + "_loading_hint_" + level;
                if (Localization.Exists(hint_key))
                {
                    tip = Localization.Get(hint_key);
                }
            }
            else
            {
                int hintIndex = LocalStorage.Get(LocalStorageConstants.HINT_INDEX_PVP, 1);
                if(!Localization.Exists("pvp_hint_" + hintIndex))
                {
                    hintIndex = 1; // reset when we run out of tips
                }
                tip = Localization.Get("pvp_hint_" + hintIndex);
                ++hintIndex;
                LocalStorage.Set(LocalStorageConstants.HINT_INDEX_PVP, hintIndex, true);
            }
        }

        // show generic tip by default
        if (tip == string.Empty)
        {
            // Runs whenever no battle hint was chosen and keeps its own stored index, separate
            // from the battle hint indices.
            int hintIndex = LocalStorage.Get(LocalStorageConstants.HINT_INDEX, 1);
            if (!Localization.Exists("generic_loading_hint_" + hintIndex))
            {
                hintIndex = 1; // reset when we run out of tips
            }
            tip = Localization.Get("generic_loading_hint_" + hintIndex);
            ++hintIndex;
            LocalStorage.Set(LocalStorageConstants.HINT_INDEX, hintIndex, true);
        }

        tipText.text = tip;
    }

    private void PopulateBuildInfoPanel()
    {
        // set up build info
        string buildInfo = string.Empty;

        // Builds "projectId: version bN-Q" followed on a new line by the Unity version and the
        // configured Type. Q is the first character of the detected quality setting name, and the
        // " bN" part is left out when the build number is an empty string.
        UnityCloudBuildManifest manifest = UnityCloudBuildManifest.GetLocalManifest();
        if (manifest != null)
        {
            buildInfo += manifest.projectId + ": " + SystemInfoHelper.instance.bundleVersion;

            if (manifest.buildNumber != string.Empty)
                buildInfo += " b" + manifest.buildNumber;

            buildInfo += "-" + QualitySettingsUtil.DetectQualitySettings().ToString().Substring(0, 1);
            buildInfo += "\n";

            buildInfo += manifest.unityVersion + " " + (string)ConfigManager.GetInstance()["Type"];
        }
        else
        {
            buildInfo += "Unable to get build manifest";
        }

        buildInfoText.text = buildInfo;
    }

    /// <summary>
    /// The cross-promo button is shown unless the config lookup gives true; the flag starts false,
    /// so the button shows unless the config reports true.
    /// </summary>
    public void ShowFTUECloudsPanel()
    {
        fixedBackgroundPanel.SetActive(false);
        controlsPanel.SetActive(false);
        ftueCloudsPanel.SetActive(true);

        if (xpromoButton != null)
        {
            bool isHidePromoButton = false;
            ParseConfig.CurrentConfig.TryGetValue("HideXpromoButton", out isHidePromoButton);

            if (!isHidePromoButton)
                xpromoButton.gameObject.SetActive(true);
        }
            
        // Unlocking this lets UpdateLoadingPanel switch to the continue text once loading
        // completes.
        tapToContinueButton.interactable = true;
    }

    public void OnKButtonClick()
    {
        // Opens the mobile window of the API returned by GetAPI, and does nothing when GetAPI
        // returns null.
        KongregateAPI kongregateApi = KongregateAPI.GetAPI();
        if (kongregateApi != null)
            kongregateApi.Mobile.OpenKongregateWindow();
    }

    public void ShowFTUEValeriaPanel()
    {
        fixedBackgroundPanel.SetActive(false);
        controlsPanel.SetActive(false);
        ftueValeriaPanel.SetActive(true);

        tapToContinueButton.interactable = true;
    }

    public void ShowLoadingPanel(bool isDeterminate, string loadMessage = null)
    {
        // A determinate load shows the bar and the text; an indeterminate load shows only the
        // spinner.
        loadingBar.gameObject.SetActive(isDeterminate);
        loadingText.gameObject.SetActive(isDeterminate);

        loadingSpinner.gameObject.SetActive(!isDeterminate);
        tapToContinueText.gameObject.SetActive(false);

        // activeSelf was set from isDeterminate just above, so the colour is applied only for
        // determinate loads that have a layout.
        if (m_preferredLayout != null && loadingBar.gameObject.activeSelf)
        {
            loadingBar.fill.color = m_preferredLayout.loadingFillColor;
        }

        if (loadingText.gameObject.activeSelf)
        {
            loadingText.text = loadMessage != null ? loadMessage : LocalizationHelper.Instance.GetText("Loading");
        }

        // The loading panel is shown only when the block panel is not visible, so a block message
        // already on screen keeps priority.
        if (blockMessagePanel != null && !blockMessagePanel.activeInHierarchy)
            loadingPanel.SetActive(true);
    }

    /// <summary>
    /// The progress value is always written. The continue text replaces the bar only when loading
    /// is complete and tap-to-continue is unlocked; if loading finishes first, the swap waits for a
    /// later call.
    /// </summary>
    public void UpdateLoadingPanel(float progress, bool isLoadComplete)
    {
        loadingBar.currentValue = progress;

        if (isLoadComplete && tapToContinueButton.interactable)
        {
            loadingBar.gameObject.SetActive(false);
            loadingText.gameObject.SetActive(false);
            loadingSpinner.gameObject.SetActive(false);

            tapToContinueText.gameObject.SetActive(true);
            tapToContinueText.text = UIUtil.GetContinueText();
        }
    }

    /// <summary>
    /// With a URL the action button reads "Update" and opens it. Without one it reads "Refresh",
    /// restarts the session, and its parent is shown or hidden by showActionButton. The Valeria
    /// panel is reused as the backdrop.
    /// </summary>
    public void ShowBlockMessagePanel(string message, string url = null, bool showActionButton = true, bool showGuestScreen = false)
    {
        m_prelaunchUpdateUrl = url;

        if (blockMessageText != null)
            blockMessageText.text = message;

        if (blockMessageURL != null)
        {
            if (!String.IsNullOrEmpty(m_prelaunchUpdateUrl))
            {
                blockMessageURL.text = url;
            }
            else
            {
                blockMessageURL.text = string.Empty;
            }
        }

        if (blockActionButtonText != null)
        {
            if (!String.IsNullOrEmpty(m_prelaunchUpdateUrl))
            {
                blockActionButtonText.text = LocalizationHelper.Instance.GetText("Update");
            }
            else
            {
                blockActionButtonText.gameObject.transform.parent.gameObject.SetActive(showActionButton);
                blockActionButtonText.text = LocalizationHelper.Instance.GetText("Refresh");
            }
        }

        if (ftueValeriaPanel != null)
        {
            ftueValeriaPanel.SetActive(true);
            // Without includeInactive this finds only an active Text. HideBlockMessagePanel
            // searches with true so it can find and re-show the Text hidden here.
            Text t = ftueValeriaPanel.GetComponentInChildren<Text>();
            if (t != null)
                t.gameObject.SetActive(false);

            // Use the valeria panel to display the Guest screen
            if (guestScreenReference != null && showGuestScreen)
            {
                // The guest sprite replaces the message text only when Resources has it; otherwise
                // the text message stays visible.
                Sprite spr = Resources.Load<Sprite>("gui/Web_GuestPage");
                
                if(spr != null)
                {
                    guestScreenReference.sprite = spr;
                    guestScreenReference.gameObject.SetActive(showGuestScreen);

                    // hide the text/alt version of the Guest message panel
                    blockMessageText.gameObject.SetActive(false);
                }
            }
        }

        if (loadingPanel != null && loadingPanel.activeInHierarchy)
            loadingPanel.SetActive(false);

        if (tipPanel != null && tipPanel.activeInHierarchy)
            tipPanel.SetActive(false);

        blockMessagePanel.SetActive(true);
    }

    /// <summary>
    /// Leaves the guest image shown; OnDisable hides it.
    /// </summary>
    public void HideBlockMessagePanel()
    {
        blockMessagePanel.SetActive(false);

        if (ftueValeriaPanel != null)
        {
            ftueValeriaPanel.SetActive(false);
            Text t = ftueValeriaPanel.GetComponentInChildren<Text>(true);
            if (t != null)
                t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The first callback is kept and later ones are ignored until OnTapToExit has run and cleared
    /// it.
    /// </summary>
    public void RegisterTapToExit(UnityAction callback)
    {
        if (m_tapToExitCallback == null && callback != null)
        {
            m_tapToExitCallback = callback;
        }
    }

    /// <summary>
    /// Clearing after the call makes each registered callback fire at most once.
    /// </summary>
    public void OnTapToExit()
    {
        if (m_tapToExitCallback != null)
        {
            m_tapToExitCallback();
            m_tapToExitCallback = null;
        }
    }

    public void OnBlockActionButtonClick()
    {
        if (!String.IsNullOrEmpty(m_prelaunchUpdateUrl))
        {
            Application.OpenURL(m_prelaunchUpdateUrl);
        }
        else
        {
            // destroyAll is set before RestartSession is called.
            MonoBehaviourSingletons.destroyAll = true;
            MonoBehaviourSingleton<SessionManager>.instance.RestartSession();
        }
    }

    public void DisplayAlertMessage(string message)
    {
        // The panel is activated first because GetComponentInChildren without includeInactive
        // finds only active children.
        alertPanel.SetActive(true);

        Text t = alertPanel.GetComponentInChildren<Text>();
        if (t != null)
        {
            t.text = message;
        }
    }

    public void OnAlertCloseClick()
    {
        alertPanel.SetActive(false);
    }

    /// <summary>
    /// Returns false until the FTUE manager is initialized, then true while any basic FTUE is not
    /// done.
    /// </summary>
    private bool ShouldShowMobileControls()
    {
        if (MonoBehaviourSingleton<FTUEManager>.instance.initialized)
            return !MonoBehaviourSingleton<FTUEManager>.instance.AreAllBasicFTUEsDone();
        return false;
    }
}
