/*
 * Tracks one active ability at a time on a unit and spaces out when the unit may trigger the next
 * one. StartTracker flags the unit's UnitStats, cancels any ongoing attack, sends
 * ACTIVE_ABILITY_TRIGGERED to the unit and to the ability's object, and makes the unit
 * invulnerable. StopTracker undoes these steps in matching order, then starts a new random
 * activation delay. Update counts that delay down and ends tracking by itself if KeepTrackerAlive
 * is not called often enough.
 */
using System;
using UnityEngine;

public class ActiveAbilityTracker : MonoBehaviour {
    private const float ACTIVATE_DELAY_LOWER_LIMIT = 0.0f;
    private const float ACTIVATE_DELAY_UPPER_LIMIT = 8.0f;
    /// <summary>
    /// Seconds without a KeepTrackerAlive call before Update ends tracking on its own.
    /// </summary>
    private const float TIMEOUT_TTL = 2;

    private bool m_canActivate;
    private float m_activationDelay;

    private float m_ttl;
    private float m_timeElapsed;

    private PlayMakerFSM m_abilityFSM;
    private bool m_isTracking;
    public bool isTracking {
        get { return m_isTracking; }
    }

    private void Awake() {
        // Activation stays off from the start: CanActivate returns false until something calls
        // ResetActivation.
        DisableActivation();
        Reset();
    }

    private void Reset() {
        m_ttl = TIMEOUT_TTL;
        m_timeElapsed = 0;

        m_isTracking = false;
        m_abilityFSM = null;
    }

    // Handle expiration of tracking.
    private void Update() {
        // We always want to be updating the activation delay even if tracking is on going
        // so that we do not need to wait for another full delay after complete activation
        if (m_canActivate) {
            // The delay keeps falling below zero, and CanActivate only checks for zero or less, so
            // it stays true once it has been reached.
            m_activationDelay -= Time.deltaTime;
        }

        if (m_isTracking) {
            m_timeElapsed += Time.deltaTime;

            // For example, if KeepTrackerAlive is last called at elapsed 0 and frames add up to
            // 2.01 seconds, StopTracker runs and sends ACTIVE_ABILITY_DONE as if the ability had
            // finished.
            if (m_timeElapsed > m_ttl) {
                Debug.LogWarning("Active ability tracking timed out for " + gameObject.name + ", this shouldn't happen.");
                StopTracker();
            }
        }
    }

    public bool CanActivate() {
        return m_canActivate && m_activationDelay <= 0;
    }

    public void ResetActivation() {
        m_canActivate = true;
        // Picks a float wait between 0 and 8 seconds, so different units become ready at different
        // times.
        m_activationDelay = UnityEngine.Random.Range(ACTIVATE_DELAY_LOWER_LIMIT, ACTIVATE_DELAY_UPPER_LIMIT);
    }

    private void DisableActivation() {
        m_canActivate = false;
        m_activationDelay = float.MaxValue;
    }

    public void StartTracker(PlayMakerFSM ability) {
        if (m_isTracking) {
            Debug.LogWarning("Already tracking active ability for " + gameObject.name + "!");
            return;
        }

        if (ability == null) {
            Debug.LogWarning("Ability to track is null!");
            return;
        }

        // Stored so StopTracker can send the done event to the same ability object.
        m_abilityFSM = ability;

        UnitStats unitStats = gameObject.GetComponent<UnitStats>();
        if (unitStats != null) {
            unitStats.isExecutingActiveAbility = true;
        }

        // Cancel attack to prevent unintended stuff from happening due to interrupted actions.
        Attack attack = gameObject.GetComponent<Attack>();
        if (attack != null && attack.IsAttacking()) {
            attack.Cancel();
        }

        // Dispatch events.
        Jallatro.Utils.GameEventUtil.SendGameObjectEvent(new GameEventData() {
            sender = gameObject,
            receiver = gameObject,
            eventName = "ACTIVE_ABILITY_TRIGGERED"
        }, false);

        Jallatro.Utils.GameEventUtil.SendGameObjectEvent(new GameEventData() {
            sender = gameObject,
            receiver = m_abilityFSM.gameObject,
            eventName = "ACTIVE_ABILITY_TRIGGERED"
        }, false);

        if (SwapHero.instance && SwapHero.instance.IsLivingHero(this.gameObject)) {
            Jallatro.Utils.PlayMakerUtil.SendGlobalEvent("HERO_ABILITY_ACTIVATED");
        }

        // Apply invulnerability
        Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<Invulnerable>(gameObject);

        // Activation stays off for the whole ability; it only comes back through the
        // ResetActivation call in StopTracker.
        DisableActivation();
        m_isTracking = true;
    }

    public void KeepTrackerAlive() {
        // Must be called from the running ability at intervals under two seconds, or Update times
        // the tracking out.
        m_timeElapsed = 0;
    }

    public void StopTracker() {
        if (!m_isTracking) {
            Debug.LogWarning("Not tracking active ability for " + gameObject.name + "!");
            return;
        }

        UnitStats unitStats = gameObject.GetComponent<UnitStats>();
        if (unitStats != null) {
            unitStats.isExecutingActiveAbility = false;
        }
        
        // Dispatch events.
        Jallatro.Utils.GameEventUtil.SendGameObjectEvent(new GameEventData() {
            sender = gameObject,
            receiver = gameObject,
            eventName = "ACTIVE_ABILITY_DONE"
        }, false);

        Jallatro.Utils.GameEventUtil.SendGameObjectEvent(new GameEventData() {
            sender = gameObject,
            receiver = m_abilityFSM.gameObject,
            eventName = "ACTIVE_ABILITY_DONE"
        }, false);

        // Clear invulnerability
        Jallatro.Utils.GameObjectUtil.DestroyComponent<Invulnerable>(gameObject);

        // ResetActivation comes before Reset because Reset clears m_abilityFSM, which the done
        // event above still reads.
        ResetActivation();
        Reset();
    }
}
