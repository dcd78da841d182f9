/*
 * Shows the victory or defeat screen from the user's battle manifest, switching the banner, title
 * text, background sprite and treasure rays to match. It enables at most one PlayMaker rewards
 * tutorial and hides the common HUD once the HUD exists.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;

public class MissionCompleteSceneController : BaseSceneController
{
    public GameObject DialogCanvas;
    public GameObject TreasureRays;
    public Image VictoryBanner;
    public Image DefeatBanner;
    public Text BannerText;
    public SpriteRenderer LowerBackground;
    public Sprite VictoryBackground;
    public Sprite DefeatBackground;

    private bool m_HUDDisabled;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;

        if (manifest.isVictory)
        {
            VictoryBanner.gameObject.SetActive(true);
            DefeatBanner.gameObject.SetActive(false);
            BannerText.text = LocalizationHelper.Instance.GetPrefixedText("VictoryDialog", "DialogTitle_", null);
            LowerBackground.sprite = VictoryBackground;
        }
        else
        {
            VictoryBanner.gameObject.SetActive(false);
            DefeatBanner.gameObject.SetActive(true);
            BannerText.text = LocalizationHelper.Instance.GetPrefixedText("DefeatDialog", "DialogTitle_", null);
            LowerBackground.sprite = DefeatBackground;
            TreasureRays.SetActive(false);
        }

        // FSMs are disabled until the first FTUERewards one that meets the conditions: the flag is
        // unset and the battle was a one-star victory on campaign_default level 1. The loop stops
        // there, so later FSMs keep their state.
        PlayMakerFSM[] fsms = GetComponents<PlayMakerFSM>();
        foreach (PlayMakerFSM fsm in fsms)
        {
            if (fsm.FsmTemplate.name == "FTUERewards"
                && !MonoBehaviourSingleton<FTUEManager>.instance.IsFTUEDone("FTUERewardsDone")
                && manifest.campaignName == "campaign_default"
                && manifest.campaignLevel == 1
                && manifest.campaignStars == 1
                && manifest.isVictory)
            {
                fsm.enabled = true;
                break;
            }

            fsm.enabled = false;
        }
    }

    void Update()
    {
        // HUDManager may not exist on the first frames, so this checks every Update until it can
        // hide the panel once.
        if (!m_HUDDisabled && HUDManager.instance)
        {
            HUDManager.instance.CommonHUDPanel.SetActive(false);
            m_HUDDisabled = true;
        }
    }
}
