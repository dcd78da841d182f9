/*
 * Shows the end-of-battle victory or defeat panel. Populate fills the mode-specific sections from
 * a BattleManifest, and Update then runs the timers. Awake hides the continue button and every
 * optional section, so only what Populate turns on is shown. Update does nothing until Populate
 * sets the deadlines and m_populated; only then do auto-exit, the continue button and manual
 * particle stepping start. Leaving, by tap or by timeout, broadcasts BATTLE_EXIT and destroys the
 * widget.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;

public class BattleResultsStampWidget : MonoBehaviour
{
	public GameObject effectsPanel;
	public GameObject mainPanel;
	public Image victoryImage;
	public Image defeatImage;
	public Button tapToContinue;
	private bool m_isVictory;
	private bool m_populated;
	public GameObject pvpContainer;
	public PVPBarBehaviour pvpBar;
	public Text enemyUsernameTextfield;
	public RectTransform tierUpRectTransform;
	public GameObject helpTextContainer;
	public GameObject arenaContainer;
	public Text arenaResultsText;
	public GameObject guildBossContainer;
	public Text guildBossResultsText;
	/// <summary>
	/// Real-time deadline after which the continue button appears.
	/// </summary>
	private float m_autoTapToContinueTime;
	/// <summary>
	/// Seconds after Populate before the widget exits on its own.
	/// </summary>
	private static float BATTLE_EXIT_WAIT = 40f;
	/// <summary>
	/// Seconds after Populate before the continue button is shown.
	/// </summary>
	private static float TAP_TO_CONTINUE_WAIT = 2f;
	private float m_autoExitTime;
	private ParticleSystem[] m_particles;
	/// <summary>
	/// Real time of the previous Update, used to step particles by elapsed real time.
	/// </summary>
	private float m_lastUpdateTime;

	private void Awake()
	{
		m_lastUpdateTime = Time.realtimeSinceStartup;
		// Cached once because Update advances these systems by hand with real elapsed time rather
		// than scaled game time.
		m_particles = effectsPanel.GetComponentsInChildren<ParticleSystem>();
		tapToContinue.gameObject.SetActive(false);
		if (pvpContainer)
		{
			pvpContainer.SetActive(false);
		}
		if (pvpBar)
		{
			pvpBar.gameObject.SetActive(false);
		}
		if (tierUpRectTransform)
		{
			tierUpRectTransform.gameObject.SetActive(false);
		}
		if (helpTextContainer)
		{
			helpTextContainer.SetActive(false);
		}
		if (arenaContainer)
		{
			arenaContainer.SetActive(false);
		}
		if (guildBossContainer)
		{
			guildBossContainer.SetActive(false);
		}
	}

	private void Update()
	{
		if (m_populated)
		{
			// Destroy takes effect at the end of the frame, so the rest of this Update still runs
			// after an exit.
			if ((float)m_autoExitTime < Time.realtimeSinceStartup)
			{
				OnBattleExit();
			}
			// This runs again every frame after the deadline, but it only re-sets the same active
			// and enabled state.
			if (m_autoTapToContinueTime < Time.realtimeSinceStartup)
			{
				DisplayTapToContinue();
			}
			if (m_particles != null)
			{
				// The delta is measured from the previous frame's timestamp.
				float deltaT = (float)(Time.realtimeSinceStartup - m_lastUpdateTime);
				foreach (ParticleSystem particle in m_particles)
				{
					particle.Simulate(deltaT, true, false);
				}
			}
		}
		// The timestamp is updated even before Populate, so the first populated frame steps
		// particles by one frame's time rather than by the whole time since Awake.
		m_lastUpdateTime = Time.realtimeSinceStartup;
	}

	private void DisplayTapToContinue()
	{
		tapToContinue.gameObject.SetActive(true);
		tapToContinue.enabled = true;
	}

	public void Populate(bool isVictory, BattleManifest battleManifest)
	{
		m_isVictory = isVictory;
		// Example: Populate at real time 100 shows the continue button after 102 and exits on its
		// own after 140.
		m_autoExitTime = Time.realtimeSinceStartup + BATTLE_EXIT_WAIT;
		m_autoTapToContinueTime = Time.realtimeSinceStartup + TAP_TO_CONTINUE_WAIT;
		victoryImage.gameObject.SetActive(m_isVictory);
		defeatImage.gameObject.SetActive(!m_isVictory);
		effectsPanel.SetActive(m_isVictory);
		// Help text appears only on a defeat outside arena and guild boss modes, and only for
		// players below level 15.
		if (!m_isVictory && !ArenaHelper.instance.IsArenaMode() && !GuildBossHelper.instance.IsGuildBossMode() && MonoBehaviourSingleton<UserManager>.instance.metadata.level < 15 && helpTextContainer)
		{
			helpTextContainer.gameObject.SetActive(true);
		}
		if (m_isVictory)
		{
			// The victory panel starts at zero scale and pops to full size over 0.5s with an
			// overshoot ease, using LeanTween's estimated real time like the particles.
			mainPanel.transform.localScale = Vector3.zero;
			LeanTween.scale(mainPanel, new Vector3(1f, 1f, 1f), 0.5f).setEase(LeanTweenType.easeOutBack).setUseEstimatedTime(true);
		}
		if (battleManifest != null)
		{
			// The branches below are exclusive: PvP that is not arena, then arena, then guild boss
			// defeat. An arena battle flagged as PvP therefore takes the arena branch.
			if (battleManifest.isPVPBattle && !battleManifest.isArenaBattle)
			{
				string enemyUsername = battleManifest.pvpEnemyUsername;
				if (!string.IsNullOrEmpty(enemyUsername))
				{
					// The key becomes PVPBattleResultOpponentName_Won or _Lost, and the opponent
					// name is passed as the username parameter.
					string localizationString = "PVPBattleResultOpponentName";
					if (isVictory)
					{
						localizationString += "_Won";
					}
					else
					{
						localizationString += "_Lost";
					}
					if ((bool)enemyUsernameTextfield)
					{
						enemyUsernameTextfield.text = LocalizationHelper.Instance.GetText(localizationString, new Dictionary<string, string>
						{
							{
								"username",
								enemyUsername
							}
						});
					}
				}
				if (pvpContainer)
				{
					pvpContainer.SetActive(true);
				}
				if ((bool)pvpBar)
				{
					pvpBar.gameObject.SetActive(true);
					pvpBar.Initialize(UserHelper.instance.GetMetadata());
					if (isVictory)
					{
						// The tier-up listener is attached only on a win. Example: 500 current
						// medals plus 30 for a win tweens the bar to 530.
						pvpBar.OnTierChangeListeners += new PVPBarBehaviour.PVPBarBehaviourDelegate(OnPVPBarTierChange);
						int medalsForNextWin = PVPHelper.instance.GetMedalsForNextWin();
						pvpBar.TweenMedals(pvpBar.currentTotalMedals + medalsForNextWin);
					}
					else
					{
						int medalsLostForNextDefeat = PVPHelper.instance.GetMedalsLostForNextDefeat();
						pvpBar.TweenMedals(pvpBar.currentTotalMedals - medalsLostForNextDefeat);
					}
				}
			}
			else if (battleManifest.isArenaBattle)
			{
				if (arenaContainer != null)
				{
					arenaContainer.SetActive(true);
					if (arenaResultsText != null)
					{
						// Wins and losses are shown against a fixed total of 2, as in "1/2".
						arenaResultsText.text = LocalizationHelper.Instance.GetText("BattleResultsStamp_ArenaContainer_Results", new Dictionary<string, string>
						{
							{
								"wins",
								BattleManager.instance.arena.attackerWins + "/2"
							},
							{
								"losses",
								BattleManager.instance.arena.attackerLosses + "/2"
							}
						});
					}
				}
			}
			else if (battleManifest.isGuildBossBattle && !m_isVictory)
			{
				// On a guild boss defeat, the defeat stamp is replaced by the conquest result.
				defeatImage.gameObject.SetActive(false);
				guildBossContainer.gameObject.SetActive(true);
				Jallatro.Data.Entry.GuildBossLevelEntry levelInProgress = GuildBossHelper.instance.levelInProgress;
				if (levelInProgress != null)
				{
					// The "%" format multiplies by 100, so dividing first shows progressToAdd as
					// its own number. Example: 12.5 becomes 0.125, which prints "+12.5%".
					float displayPercentage = levelInProgress.progressToAdd / 100f;
					guildBossResultsText.text = "conquest results" + string.Format("\n+{0}", displayPercentage.ToString("0.##%", System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}
		// Set last, so Update starts its timers only after every section is filled.
		m_populated = true;
	}

	public void OnClick()
	{
		OnBattleExit();
	}

	/// <summary>
	/// Shared by the tap path and the timeout path. The broadcast happens before the widget is
	/// destroyed.
	/// </summary>
	private void OnBattleExit()
	{
		Messenger.Broadcast("BATTLE_EXIT");
		Destroy(base.gameObject);
	}

	private void OnPVPBarTierChange(PVPBarBehaviour pvpBar)
	{
		if ((bool)tierUpRectTransform)
		{
			tierUpRectTransform.gameObject.SetActive(true);
			// The tier-up banner starts flat (y scale 0) and grows to full height over 0.25s.
			tierUpRectTransform.localScale = new Vector3(1f, 0f, 1f);
			LeanTween.scale(tierUpRectTransform, Vector3.one, 0.25f).setUseEstimatedTime(true);
		}
	}
}
