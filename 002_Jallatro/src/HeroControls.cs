/*
 * Turns input requests into actions on whichever hero SwapHero currently reports, and caches that
 * hero's layer-0 Animator state tag so the state checks can gate movement, attack and roll
 * requests. Update refreshes the hero, its Animator and the tag every frame, and clears all three
 * when no hero exists, so every action method then returns false. Subclasses call the protected
 * Hero* methods from their own input handlers. Each successful move, attack or roll broadcasts a
 * PlayMaker global event and resets the idle timer, which otherwise fires a long-idle animation
 * trigger outside the FTUE campaign level.
 */
using UnityEngine;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Utils;

public class HeroControls : MonoBehaviour {

	/// <summary>
	/// Seconds of Time.time without a successful move, attack or roll before Update fires
	/// LongIdleTrigger and restarts the timer.
	/// </summary>
	private const float IDLE_DELAY = 6.0f;
    /// <summary>
    /// Multiplies relative movement input; for example, a joystick axis of (0.3, 0.2) becomes (0.6,
    /// 0.4), with a magnitude of about 0.72.
    /// </summary>
    private const float FEEL_GOOD_FACTOR = 2.0f;
    /// <summary>
    /// Scaled movement magnitude that HeroMoveAlong must exceed to cancel an attack; a raw input of
    /// (0.2, 0) scales to 0.4 and leaves the attack running.
    /// </summary>
    private const float CANCEL_ATTACK_MAGNITUDE = 0.5f;

    // references
	private SNCameraController m_snCamera;
    private GameObject m_currHero;
    private Animator m_currHeroAnim;
    /// <summary>
    /// Set only in Update from layer 0, and reset to 0 when there is no hero.
    /// </summary>
    private int m_currHeroTagHash;

	/// <summary>
	/// These flags gate moving, attacking and rolling independently; HeroStop ignores moveAllowed.
	/// </summary>
	public bool moveAllowed = true;
    public bool attackAllowed = true;
    public bool rollAllowed = true;

    #region States

    // animation tags
    private static int combatTagHash = Animator.StringToHash("combat");
    private static int rollingTagHash = Animator.StringToHash("rolling");
    private static int knockbackTagHash = Animator.StringToHash("knockback");
    private static int locomotionTagHash = Animator.StringToHash("Locomotion");
    /// <summary>
    /// Time.time of the last idle reset, compared against IDLE_DELAY in Update.
    /// </summary>
    private float m_lastIdleTriggerTime;

    /// <summary>
    /// The Is* checks compare against the tag cached in the last Update, not a fresh Animator
    /// query.
    /// </summary>
    public bool IsAttacking() {
        return m_currHeroTagHash == combatTagHash;
    }

    public bool IsRolling() {
        return m_currHeroTagHash == rollingTagHash;
    }

    public bool IsKnockbacked() {
        return m_currHeroTagHash == knockbackTagHash;
    }

    public bool IsMoving() {
        return m_currHeroTagHash == locomotionTagHash;
    }

    /// <summary>
    /// Reads UnitStats on each call and returns false when there is no hero or no UnitStats
    /// component.
    /// </summary>
    public bool IsExecutingActiveAbility() {
        bool isExecutingActive = false;

        if (m_currHero != null) {
            UnitStats stats = m_currHero.GetComponent<UnitStats>();
            if (stats != null) {
                isExecutingActive = stats.isExecutingActiveAbility;
            }
        }

        return isExecutingActive;
    }

    #endregion

    #region Properties

    public SNCameraController snCamera {
        get { return m_snCamera; }
    }

    public GameObject currHero {
        get { return m_currHero; }
    }

    #endregion

    #region Unity Events

    protected virtual void Awake() {
        // Requires a scene object named "_camera" that carries an SNCameraController, because the
        // result of GameObject.Find is used without a null check.
        m_snCamera = GameObject.Find("_camera").GetComponent<SNCameraController>();
        UltraAssetManager.Instantiate("input/UltraTouch");
    }

    protected virtual void Start() {
        ResetCurrentHeroValues();
        ResetIdleTimer();
    }

    protected virtual void Update() {
        // Re-reading the hero every frame picks up hero swaps without any event from SwapHero.
        if (SwapHero.instance && SwapHero.instance.currentHero != null) {
            m_currHero = SwapHero.instance.currentHero;
            m_currHeroAnim = SwapHero.instance.currentHero.GetComponent<Animator>();

            if (m_currHeroAnim != null) {
                AnimatorStateInfo info = m_currHeroAnim.GetCurrentAnimatorStateInfo(0);
                m_currHeroTagHash = info.tagHash;

                // The idle trigger is skipped in the FTUE campaign level, and it fires at most
                // once per IDLE_DELAY because the timer resets right after it.
                if (!FTUEManager.instance.IsInFTUECampaignLevel() && Time.time - m_lastIdleTriggerTime > IDLE_DELAY) {
                    m_currHeroAnim.SetTrigger("LongIdleTrigger");
                    ResetIdleTimer();
                }
            }
        } else {
            ResetCurrentHeroValues();
        }
    }

	protected virtual void OnDestroy() {
        ResetCurrentHeroValues();
        m_snCamera = null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns true only when a Locomotion component received the move. Rolling and knockback block
    /// movement entirely.
    /// </summary>
    protected bool HeroMoveAlong(Vector2 direction) {
        if (this.enabled && moveAllowed && m_currHero != null && !IsRolling() && !IsKnockbacked()) {
            Vector2 moveVec = new Vector2(direction.x, direction.y) * FEEL_GOOD_FACTOR;

            // An attack is cancelled, and the Animator forced back to Locomotion, only when no
            // active ability is running and the input is strong enough. Weaker input still moves
            // the hero without interrupting the attack.
            if (!IsExecutingActiveAbility() && IsAttacking() && moveVec.magnitude > CANCEL_ATTACK_MAGNITUDE) {
                Attack attack = m_currHero.GetComponent<Attack>();
                if (attack != null) {
                    attack.Cancel();
                }

                if (m_currHeroAnim != null) {
                    m_currHeroAnim.Play("Locomotion");
                }
            }

            Locomotion locomotion = m_currHero.GetComponent<Locomotion>();
            if (locomotion != null) {
                locomotion.MoveRelative(moveVec);

                // The FTUE move hint is hidden only when mobile controls are in use.
                if ( FTUEManager.instance.ftueControlsDisplay != null && Jallatro.Utils.GameUtil.IsUsingMobileControls() ) {
                    FTUEManager.instance.ftueControlsDisplay.HideMoveControls();
                }
                PlayMakerUtil.SendGlobalEvent(BroadcastMessages.PLAYER_HERO_MOVED);
                ResetIdleTimer();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Move the hero to a specific set of (x, z) coordinates.
    /// </summary>
    /// <param name="destination"></param>
    /// <returns></returns>
    protected bool HeroMoveTo(Vector3 destination) {
        // Unlike HeroMoveAlong, this requires UnitStats to be present. It also checks the path
        // before cancelling anything, so an unreachable destination leaves a running attack
        // untouched.
        if (this.enabled && moveAllowed && m_currHero != null && !IsRolling() && !IsKnockbacked()) {
            UnitStats stats = m_currHero.GetComponent<UnitStats>();
            if (stats == null || stats.isExecutingActiveAbility) {
                return false;
            }

            Locomotion locomotion = m_currHero.GetComponent<Locomotion>();
            if (locomotion == null || !locomotion.CanPathToPosition(destination)) {
                return false;
            }
            
            if (IsAttacking()) {
                Attack attack = m_currHero.GetComponent<Attack>();
                if (attack != null) {
                    attack.Cancel();
                }

                if (m_currHeroAnim != null) {
                    m_currHeroAnim.Play("Locomotion");
                }
            }

            locomotion.MoveTo(destination);

            if ( FTUEManager.instance.ftueControlsDisplay != null && Jallatro.Utils.GameUtil.IsUsingMobileControls() ) {
                FTUEManager.instance.ftueControlsDisplay.HideMoveControls();
            }


            PlayMakerUtil.SendGlobalEvent(BroadcastMessages.PLAYER_HERO_MOVED);
            ResetIdleTimer();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Move the hero to a position relative to the target screen position.
    /// NOTE: If you want to move your hero based on a tap, this is the method.
    /// </summary>
    /// <param name="screenPosition"></param>
    /// <returns></returns>
    protected bool HeroMoveToScreenPosition(Vector3 screenPosition) {
        if (m_currHero != null) {
            // The direction is a pixel offset. For example, a tap at (600, 400) with the hero
            // drawn at (500, 300) gives (100, 100), which scales to (200, 200) and far exceeds the
            // cancel threshold.
            Vector3 heroPos = CameraUtil.GetMainCamera().WorldToScreenPoint(m_currHero.transform.position);
            return HeroMoveAlong(new Vector2(screenPosition.x - heroPos.x, screenPosition.y - heroPos.y));
        }

        return false;
    }

    /// <summary>
    /// Halts Locomotion regardless of moveAllowed or the animation state; it only needs the
    /// component to be enabled and a hero to be present.
    /// </summary>
    protected bool HeroStop() {
        if (this.enabled && m_currHero != null) {
            Locomotion locomotion = m_currHero.GetComponent<Locomotion>();
            if (locomotion != null) {
                locomotion.Stop();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attacks are refused while SwapHero auto-pilot is on or during knockback, but rolling and
    /// active abilities do not block them here.
    /// </summary>
    protected bool HeroAttack() {
        if (this.enabled && attackAllowed && SwapHero.instance != null && !SwapHero.instance.isAutoPilotEnabled && 
            m_currHero != null && !IsKnockbacked()) {
            Attack attack = m_currHero.GetComponent<Attack>();

            if (attack != null) {
                attack.Trigger();

                if ( FTUEManager.instance.ftueControlsDisplay != null && Jallatro.Utils.GameUtil.IsUsingMobileControls() ) {
                        FTUEManager.instance.ftueControlsDisplay.HideAttackControls();
                }
 

                PlayMakerUtil.SendGlobalEvent(BroadcastMessages.PLAYER_HERO_ATTACKED);
                ResetIdleTimer();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs the cached Animator, because the roll is started by playing the "Rolling" state
    /// directly. It cancels any attack and stops Locomotion before turning the hero.
    /// </summary>
    protected bool HeroRollAlong(Vector2 direction) {
        if (this.enabled && rollAllowed && m_currHero != null && m_currHeroAnim != null && !IsRolling() && !IsKnockbacked() && 
            !IsExecutingActiveAbility()) {
            Attack attack = SwapHero.instance.currentHero.GetComponent<Attack>();

            if (attack != null) {
                attack.Cancel();
            }

            Locomotion locomotion = SwapHero.instance.currentHero.GetComponent<Locomotion>();
            if (locomotion != null) {
                locomotion.Stop();
            }

            // orient the hero towards the screen directon
            float targetAngle = Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg + CameraUtil.GetMainCamera().transform.rotation.eulerAngles.y;
            m_currHero.transform.rotation = Quaternion.AngleAxis(targetAngle, Vector3.up);

            // have the hero roll
            m_currHeroAnim.Play("Rolling");
            UltraSoundManager.instance.PlayClip(AudioClipName.Roll);
            PFX.Notify(SwapHero.instance.currentHero, BroadcastMessages.PLAYER_HERO_ROLLED);
            PlayMakerUtil.SendGlobalEvent(BroadcastMessages.PLAYER_HERO_ROLLED);
            ResetIdleTimer();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Roll the hero to a position relative to the target screen position.
    /// NOTE: If you want to roll your hero based on a tap, this is the method.
    /// </summary>
    /// <param name="screenPosition"></param>
    /// <returns></returns>
    protected bool HeroRollToScreenPosition(Vector3 screenPosition) {
        if (m_currHero != null) {
            Vector3 heroPos = CameraUtil.GetMainCamera().WorldToScreenPoint(m_currHero.transform.position);
            return HeroRollAlong(new Vector2(screenPosition.x - heroPos.x, screenPosition.y - heroPos.y));
        }

        return false;
    }

    /// <summary>
    /// Clearing these makes every Hero* action return false until Update finds a hero again.
    /// </summary>
    private void ResetCurrentHeroValues() {
        m_currHero = null;
        m_currHeroAnim = null;
        m_currHeroTagHash = 0;
    }

    private void ResetIdleTimer() {
        m_lastIdleTriggerTime = Time.time;
    }

    #endregion

    #region Statics

    /// <summary>
    /// Returns null under mobile controls, so callers must handle null; otherwise it returns four
    /// keys.
    /// </summary>
    public static KeyCode[] SwapHeroHotKeys() {
        if (GameUtil.IsUsingMobileControls()) {
            return null;
        } else {
            return new KeyCode[] { KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R };
        }
    }

    public static KeyCode[] AbilityHotKeys() {
        if (GameUtil.IsUsingMobileControls()) {
            return null;
        } else {
            return new KeyCode[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4 };
        }
    }

    #endregion
}
