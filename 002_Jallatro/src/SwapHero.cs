/*
 * Keeps the player's hero party, tracks which hero is the player-controlled leader, and holds the
 * autopilot mode. SetupHeroes and AddHero prepare heroes through InitHero, and SwapInHero and its
 * next and previous variants change the leader. ChangePartyLeader then gives the leader manual
 * control (Targetting on, NPC FSM off) and points every other hero at it through the FSM's Leader
 * variable. Update drops destroyed heroes each frame and swaps in another hero if the leader died.
 * Autopilot is loaded in OnBattleReady, cycled by IncrementAutoPilotSpeed and applied by
 * UpdateAutoPilot, and SetupHeroes must run before the methods that iterate the hero list without
 * a null check.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Jallatro;
using Jallatro.Utils;
using Jallatro.Constants;
using Jallatro.Helpers;
using HutongGames.PlayMaker;

public class SwapHero : GameBehaviour
{


    /// <summary>
    /// Set in Awake, so the static instance property returns whichever component woke last.
    /// </summary>
    protected static SwapHero m_instance;
    /// <summary>
    /// Optional extra ally that ChangeNPCAllyLeader points at the current leader whenever the
    /// leader changes.
    /// </summary>
    protected GameObject m_npcAlly;
    /// <summary>
    /// True while the leader is AI-driven. UpdateHeroLeaderState and FollowLeader read it when
    /// roles change, and InitializeAutoPilotSpeedFromLocalStorage and IncrementAutoPilotSpeed write
    /// it.
    /// </summary>
    protected bool m_isAutoPilotEnabled;

    /// <summary>
    /// When true, OnBattleReady leaves the autopilot flag and speed as they are instead of loading
    /// them from local storage.
    /// </summary>
    public bool skipAutoEnableAutoPilotCheck = false;
    
    // "Private" variables
    protected List<GameObject> m_heroes;
    /// <summary>
    /// Can point at a hero that is no longer in m_heroes, when Update removed the dead leader and
    /// no other hero was left to swap in.
    /// </summary>
    protected GameObject m_currentHero;
    /// <summary>
    /// Game time multiplier for autopilot. UpdateAutoPilot only adds a time scale when it is above
    /// 1, so the default 1 means normal speed.
    /// </summary>
    protected int m_autoPilotSpeed = 1;
    /// <summary>
    /// Added in Start by AttachControls and null before that, so isForceAttackEnabled reports false
    /// until Start has run.
    /// </summary>
    protected HeroControls m_controls;
    /// <summary>
    /// When true, cycling past the last autopilot speed wraps back to the first speed instead of
    /// turning autopilot off.
    /// </summary>
    public bool forceAutoPilot = false;
    
    /// <summary>
    /// Layer mask that InitHero gives to every hero's Attack component.
    /// </summary>
    private static LayerMask TARGET_MASK = (LayerMask)393216;

    //---------------
    // Public
    //---------------

    public static SwapHero instance { get { return m_instance; } }
    public bool isAutoPilotEnabled { get { return m_isAutoPilotEnabled; } }
    public int autoPilotSpeed { get { return m_autoPilotSpeed; } }

    /// <summary>
    /// Returns a copy, so callers that add or remove entries don't change the party. It is null
    /// until SetupHeroes has run.
    /// </summary>
    public List<GameObject> heroes
    {
        get
        {
            if (m_heroes == null)
            {
                return null;
            }

            return m_heroes.ToList();
        }
    }

    public GameObject currentHero { get { return m_currentHero; } }

    //---------------
    // GameBehaviour
    //---------------

    void Awake()
    {
        m_instance = this;
    }

    void Start()
    {
        AttachControls();
    }

    void Update()
    {
        // A hero counts as dead when its DestroyableObject reports destroyed, which works because
        // InitHero turns off destroyOnDeath so the object stays around.
        if (m_heroes != null && m_heroes.Count > 0) {
            bool currentHeroDied = false;
            // Dead heroes are collected first and removed after the loop, because removing from
            // m_heroes inside its own foreach would throw.
            List<GameObject> heroesToBeRemoved = new List<GameObject>();
            foreach (GameObject hero in m_heroes) {
                if (hero != null) {
                    DestroyableObject destroyable = hero.GetComponent<DestroyableObject>();
                    if (destroyable != null) {
                        if (destroyable.destroyed) {
                            heroesToBeRemoved.Add(hero);
                            if (m_currentHero != null && m_currentHero == hero) {
                                currentHeroDied = true;
                            }
                        }
                    }
                }
            }

            foreach (GameObject hero in heroesToBeRemoved) {
                m_heroes.Remove(hero);
            }

            if (currentHeroDied == true)
            {
                // The dead leader is already out of the list, so IndexOf in SwapInNextHero returns
                // -1 and the first remaining hero becomes leader. With no heroes left nothing is
                // swapped. LEADER_CHANGED and HERO_SWAPPED, when sent, go out before
                // LEADER_DESTROYED.
                SwapInNextHero();
                PlayMakerUtil.SendGlobalEvent("LEADER_DESTROYED", null);
            }
        }
    }

    //---------------
    // Public
    //---------------
    public bool HasLivingHero()
    {
        return GetLivingHeroCount() > 0;
    }

    /// <summary>
    /// Counts heroes whose DestroyableObject exists and isn't destroyed. A hero without that
    /// component is not counted.
    /// </summary>
    public int GetLivingHeroCount()
    {
        int count = 0;
        foreach (GameObject hero in m_heroes)
        {
            DestroyableObject destroyable = hero.GetComponent<DestroyableObject>();
            if (destroyable != null && !destroyable.destroyed)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// True only if go is in the party and its DestroyableObject exists and isn't destroyed. A
    /// non-member, or a hero without that component, gives false.
    /// </summary>
    public bool IsLivingHero(GameObject go)
    {
        foreach (GameObject hero in m_heroes)
        {
            if (hero == go)
            {
                DestroyableObject destroyable = hero.GetComponent<DestroyableObject>();
                if (destroyable != null && !destroyable.destroyed)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void SetupHeroes(List<GameObject> heroes)
    {
        // The list is copied, so later changes to the caller's list don't affect the party.
        m_heroes = new List<GameObject>(heroes);

        // With an empty list the method stops here. m_heroes is left empty and m_currentHero keeps
        // its old value, so no leader is set.
        if (m_heroes.Count == 0)
        {
            Debug.LogWarning("SetUpHeroes was called with no heroes. This is undefined");
            return;
        }

        foreach (GameObject hero in m_heroes)
        {
            InitHero(hero);
        }

        // The first hero in the given list starts as leader, and ChangePartyLeader then applies
        // the leader and follower states.
        m_currentHero = m_heroes[0];

        ChangePartyLeader();
        SetupNPCAllies();
    }

    /// <summary>
    /// Adds a hero as a follower of the current leader. It is ignored entirely if SetupHeroes
    /// hasn't created the list yet.
    /// </summary>
    public void AddHero(GameObject hero)
    {
        if (m_heroes != null)
        {
            InitHero(hero);

            m_heroes.Add(hero);

            UpdateHeroLeaderState(hero, false);
            FollowLeader(hero, currentHero);
        }
    }

    private void InitHero(GameObject hero)
    {
        hero.layer = 16; // Set allies layer
        
        Attack attack = hero.GetComponent<Attack>();
        if (attack != null)
        {
            attack.TargetMask = TARGET_MASK;
        }
        
        DestroyableObject destroyable = hero.GetComponent<DestroyableObject>();
        if (destroyable != null)
        {
            // Keeps the hero's object in the scene after death with its destroyed flag set, which
            // is the state Update and the living-hero checks look for.
            destroyable.destroyOnDeath = false;
        }
                
        // Register squad member
        BattleManifest battleManifest = UserManager.instance.battleManifest;
        if (battleManifest != null) {
            battleManifest.RegisterSquadMember(hero);
        }

        if (BattleManager.instance != null) {
            BattleManager.instance.AddUnitStatsModifiers(hero);
        }

        UnitStats unitStats = hero.GetComponent<UnitStats>();
        if (unitStats != null)
        {
            // Doubles the base aggro radius every time a hero passes through here, e.g. 5 becomes
            // 10. A hero initialized twice would end up at 20.
            unitStats.BaseAggroRadius *= 2.0f;
        }
    }

    /// <summary>
    /// Moves the purple health bar highlight and shows a marker on the new leader. It then
    /// re-applies leader and follower roles, repoints the NPC ally, and sends HERO_SWAPPED after
    /// the LEADER_CHANGED that ChangePartyLeader sends.
    /// </summary>
    public void SwapInHero(GameObject hero)
    {
        GameObject previousHero = m_currentHero;
        // Swapping to the hero who already leads does nothing and sends no events.
        if (previousHero == hero)
        {
            return;
        }

        m_currentHero = hero;

        if (previousHero != null)
        {
            HealthBarBehaviour previousHealthBar = previousHero.GetComponentInChildren<HealthBarBehaviour>();
            if (previousHealthBar != null)
            {
                previousHealthBar.usePurpleHealthBar = false;
            }
        }

        if (m_currentHero != null)
        {
            HealthBarBehaviour newHealthBar = m_currentHero.GetComponentInChildren<HealthBarBehaviour>();
            if (newHealthBar != null)
            {
                newHealthBar.usePurpleHealthBar = true;
            }

            // World Text
            float highlight = 1.5f;
            float length = 1.0f;
            // Shows a short "V" marker attached to the new leader through WorldTextManager.
            WorldTextEntry textEntry = new WorldTextEntry(new Vector3(0f, 1.2f, 0f), length, 1f, highlight);
            textEntry.message = "V";
            textEntry.color = new Color(255, 0, 255);
            textEntry.target = m_currentHero.gameObject;
            WorldTextManager.instance.AddMessage(textEntry);
        }

        ChangePartyLeader();
        ChangeNPCAllyLeader();

        PlayMakerUtil.SendGlobalEvent("HERO_SWAPPED", null);
    }

    /// <summary>
    /// Moves leadership one step forward in list order, wrapping at the end. With heroes A, B, C
    /// and B leading, C becomes leader; with C leading, A does.
    /// </summary>
    public void SwapInNextHero()
    {
        if (m_currentHero != null)
        {
            // If the leader isn't in the list, IndexOf gives -1, so index becomes 0 and the first
            // hero is chosen.
            int currentHeroIndex = m_heroes.IndexOf(m_currentHero);
            int index = currentHeroIndex + 1;

            if (index >= m_heroes.Count)
            {
                index = 0;
            }

            // Guards the empty list: index 0 against Count 0 fails here and nothing is swapped.
            if (index < m_heroes.Count)
            {
                GameObject newHero = m_heroes[index];
                if (newHero != null && newHero != m_currentHero)
                {
                    SwapInHero(newHero);
                }
            }
        }
    }

    /// <summary>
    /// Steps backward in list order, the mirror of SwapInNextHero. From the first hero it wraps to
    /// the last, and a leader missing from the list (IndexOf -1, index -2) also lands on the last
    /// hero.
    /// </summary>
    public void SwapInPreviousHero()
    {
        if (m_currentHero != null)
        {
            int currentHeroIndex = m_heroes.IndexOf(m_currentHero);
            int index = currentHeroIndex - 1;

            if (index < 0)
            {
                index = m_heroes.Count - 1;
            }

            if (index < m_heroes.Count)
            {
                GameObject newHero = m_heroes[index];
                if (newHero != null && newHero != m_currentHero)
                {
                    SwapInHero(newHero);
                }
            }
        }
    }

    /// <summary>
    /// Makes every other living hero aggro the attacker that aggroed aggroedHero. Null entries and
    /// destroyed heroes are skipped.
    /// </summary>
    public void AggroHeroes(GameObject aggroedHero, GameObject aggroer)
    {
        foreach (GameObject hero in m_heroes)
        {
            if (hero == null || hero == aggroedHero)
            {
                continue;
            }

            DestroyableObject destroyable = hero.GetComponent<DestroyableObject>();
            if (destroyable != null && !destroyable.destroyed)
            {
                destroyable.Aggro(aggroer, false, false);
            }
        }
    }

    /// <summary>
    /// With addInvulnerability, each hero gets or reuses an Invulnerable component set to the
    /// starting duration. Autopilot settings are then loaded unless skipAutoEnableAutoPilotCheck is
    /// set.
    /// </summary>
    public void OnBattleReady(bool addInvulnerability)
    {
        if (m_heroes != null)
        {
            foreach (GameObject hero in m_heroes)
            {
                if (addInvulnerability)
                {
                    Invulnerable invulnerable = GameObjectUtil.GetOrCreateComponent<Invulnerable>(hero);
                    invulnerable.SetDuration(BattleHelper.instance.GetStartingInvulnerability());
                }
            }
        }

        if (!skipAutoEnableAutoPilotCheck)
        {
            InitializeAutoPilotSpeedFromLocalStorage();
        }
    }

    //---------------
    // Protected
    //---------------

    protected void ChangeNPCAllyLeader()
    {
        if (m_npcAlly != null && m_currentHero != null)
        {
            FollowLeader(m_npcAlly, m_currentHero);
        }
    }

    /// <summary>
    /// Must run after m_currentHero is set. Each other hero gets follower state and is pointed at
    /// the leader, then the leader gets leader state and LEADER_CHANGED is sent.
    /// </summary>
    protected void ChangePartyLeader()
    {
        foreach (GameObject hero in m_heroes)
        {
            if (hero != currentHero)
            {
                UpdateHeroLeaderState(hero, isLeader: false);
                FollowLeader(hero, currentHero);
            }
        }

        UpdateHeroLeaderState(currentHero, isLeader: true);

        PlayMakerUtil.SendGlobalEvent("LEADER_CHANGED", null);
    }

    /// <summary>
    /// Switches one hero between manual leader and AI follower. A leader gets Targetting on, its
    /// target indicator shown, and auto-attack and the NPC FSM off; a follower gets the opposite.
    /// The autopilot block at the end always acts on m_currentHero, not on hero, so it runs again
    /// for every hero ChangePartyLeader passes in.
    /// </summary>
    protected void UpdateHeroLeaderState(GameObject hero, bool isLeader)
    {
        Targetting targetting = hero.GetComponent<Targetting>();
        if (targetting != null) {
            targetting.enabled = isLeader;
        }

        Attack attack = hero.GetComponent<Attack>();
        if (attack)
        {
            attack.AllowTargetIndicator = isLeader;
            attack.AutoAttack = !isLeader;
        }
        
        PlayMakerFSM heroAi = PlayMakerUtil.GetPlayMakerFSM(hero, PlayMakerFsmName.NPC);
        if (heroAi)
        {
            heroAi.enabled = !isLeader;
        }

        // Scans the whole scene for swap buttons on each call, and highlights the button belonging
        // to this hero only while it leads.
        HeroSwapButtonBehaviour[] swapButtons = GameObject.FindObjectsOfType<HeroSwapButtonBehaviour>();
        foreach (HeroSwapButtonBehaviour swapButton in swapButtons)
        {
            if (swapButton.hero == hero)
            {
                swapButton.usePurpleHealthBar = isLeader;
            }
        }

        if (isLeader)
        {
            Locomotion locomotion = hero.GetComponent<Locomotion>();
            if (locomotion)
            {
                // Clears any chase target, so a newly appointed leader stops pursuing what it was
                // chasing as a follower.
                locomotion.ChaseTarget = null;
            }
        }

        // With autopilot on, the leader is handed back to its NPC FSM, overriding the manual
        // settings above. Otherwise manual control is re-applied.
        if (m_currentHero != null)
        {
            // update autopilot, if new leader is auto-piloting
            if (m_isAutoPilotEnabled)
            {
                ActivateHeroAutoPilot(m_currentHero);
            }
            else
            {
                DeActivateHeroAutoPilot(m_currentHero);
            }
        }
    }

    /// <summary>
    /// Dead followers, and followers without a DestroyableObject, are left alone. Living followers
    /// have any autopilot movement stopped and get leader written into their NPC FSM's Leader
    /// variable.
    /// </summary>
    protected void FollowLeader(GameObject follower, GameObject leader)
    {
        DestroyableObject destroyable = follower.GetComponent<DestroyableObject>();
        if (destroyable == null || destroyable.destroyed)
        {
            return;
        }

        // assume all followers are not in auto-pilot mode
        if (m_isAutoPilotEnabled)
        {
            // For a hero other than the leader, this only clears its chase target and stops its
            // movement.
            DeActivateHeroAutoPilot(follower);
        }

        PlayMakerFSM npcAi = PlayMakerUtil.GetPlayMakerFSM(follower, PlayMakerFsmName.NPC);
        if (npcAi)
        {
            FsmGameObject fsmLeader = npcAi.FsmVariables.GetFsmGameObject("Leader");
            fsmLeader.Value = leader;
        }
    }

    /// <summary>
    /// Adds either the mobile or the web control component, and isForceAttackEnabled later checks
    /// which one was added.
    /// </summary>
    protected void AttachControls()
    {
        if ( GameUtil.IsUsingMobileControls())
        {
            m_controls = gameObject.AddComponent<HeroControlsMobile>();
        }
        else
        {
            m_controls = gameObject.AddComponent<HeroControlsWeb>();
        }
    }

    private void SetupNPCAllies()
    {
        if (m_npcAlly != null || m_currentHero == null)
        {
            return;
        }

        if (m_npcAlly != null)
        {
            m_npcAlly.layer = 16; // Set allies layer
            m_npcAlly.transform.position = m_currentHero.transform.position;
            m_npcAlly.transform.position += Vector3.left * 3f;

            ChangeNPCAllyLeader();
        }
    }

    /// <summary>
    /// Settings are only loaded in offline battles or once all basic FTUEs are done; otherwise the
    /// current flag and speed stay. A stored preferred speed of -1 means none was saved, since
    /// IncrementAutoPilotSpeed writes -1 when autopilot is off.
    /// </summary>
    public void InitializeAutoPilotSpeedFromLocalStorage()
    {
        bool isOfflineBattle = UserManager.instance.battleManifest != null 
            && UserManager.instance.battleManifest.isOfflineBattle;

        if (isOfflineBattle || FTUEManager.instance.AreAllBasicFTUEsDone())
        {   
            List<int> autoPilotSpeeds = BattleHelper.instance.GetAutoPilotSpeeds();
            // is auto mode on in local storage?
            if (autoPilotSpeeds != null && autoPilotSpeeds.Count > 0 && LocalStorage.Get(LocalStorageConstants.AUTO_MODE_ON, true))
            {
                // we have a preferred speed?
                int preferredSpeed = LocalStorage.Get(LocalStorageConstants.AUTO_MODE_PREFERRED_SPEED, -1);
                // A stored 2 turns autopilot on at speed 2. The stored value isn't checked against
                // the speed list; IncrementAutoPilotSpeed falls back to the first speed when it
                // isn't found.
                if (preferredSpeed != -1)
                {
                    m_isAutoPilotEnabled = true;
                    m_autoPilotSpeed = preferredSpeed;
                }
                else
                {
                    // if arena, enable autopiloting automatically
                    if (UserManager.instance.battleManifest != null && UserManager.instance.battleManifest.isArenaBattle && preferredSpeed == -1) {
                        // Arena battles with no saved preference start on autopilot at the first
                        // listed speed. Other battles keep autopilot off but still take the first
                        // speed.
                        m_autoPilotSpeed = autoPilotSpeeds[0];
                        m_isAutoPilotEnabled = true;
                    } else {
                        m_isAutoPilotEnabled = false;
                        m_autoPilotSpeed = autoPilotSpeeds[0];
                    }
                }
                // Passes true, so the leader is set to match the loaded flag and
                // AUTO_PILOT_CHANGED is sent even when nothing changed.
                UpdateAutoPilot(true);
            }
        }
    }

    /// <summary>
    /// The AUTO_PILOT time scale is removed first so scales never stack, then re-added only for
    /// speeds above 1. For example, speed 2 adds a scale of 2, while speed 1 leaves none.
    /// </summary>
    public void UpdateAutoPilot (bool stateChanged)
    {
        TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.AUTO_PILOT);
        if (m_autoPilotSpeed > 1) {
             TimeScaleManager.instance.AddGameTimeScale(TimeScaleID.AUTO_PILOT, m_autoPilotSpeed);
        }
        
        // Only a change of the on/off flag reassigns leader control and notifies the main camera.
        // Speed-only changes skip this block.
        if (stateChanged)
        {
            if (m_isAutoPilotEnabled)
            {
                ActivateHeroAutoPilot(m_currentHero);
            }
            else
            {
                DeActivateHeroAutoPilot(m_currentHero);
            }
            
            GameEventData data = new GameEventData()
            {
                sender = this.gameObject,
                receiver = CameraUtil.GetMainCamera().gameObject,
                eventName = "AUTO_PILOT_CHANGED"
            };
            GameEventUtil.SendGameObjectEvent(data, false);
        }

        // The HUD button is refreshed in every case, so it also shows speed-only changes.
        HUDManager.instance.UpdateAutoPilotButton();
    }

    /// <summary>
    /// Cycles from off through each listed speed and back to off. With speeds [1, 2, 4], off
    /// becomes on at 1, then 1 becomes 2 and 2 becomes 4. From 4, autopilot turns off (or stays on
    /// with forceAutoPilot) and the speed resets to 1.
    /// </summary>
    public void IncrementAutoPilotSpeed()
    {
        bool oldAutoPilotState = m_isAutoPilotEnabled;
        
        List<int> autoPilotSpeeds = BattleHelper.instance.GetAutoPilotSpeeds();
        // Without configured speeds, autopilot is forced off and the method returns before the
        // preference is stored or UpdateAutoPilot runs.
        if (autoPilotSpeeds == null || autoPilotSpeeds.Count == 0)
        {
            m_isAutoPilotEnabled = false;
            return;
        }
        
        if (!m_isAutoPilotEnabled)
        {
            m_isAutoPilotEnabled = true;
            m_autoPilotSpeed = autoPilotSpeeds[0];
            
        }
        else
        {
            int currentIndex = autoPilotSpeeds.IndexOf(m_autoPilotSpeed);
            if (currentIndex >= 0) {
                int newIndex = currentIndex + 1;
                if (newIndex >= autoPilotSpeeds.Count)
                {
                    if (!forceAutoPilot)
                    {
                        m_isAutoPilotEnabled = false;
                    }
                    m_autoPilotSpeed = autoPilotSpeeds[0];
                }
                else
                {
                    m_autoPilotSpeed = autoPilotSpeeds[newIndex];
                }
            } else {
                // A current speed that isn't in the list, such as a stored preference no longer
                // offered, restarts at the first speed with autopilot kept on.
                m_autoPilotSpeed = autoPilotSpeeds[0];
            }
        }
        
        // Update localStorage
        int preferredSpeed = m_autoPilotSpeed;
        // Stores -1 when autopilot is off, which InitializeAutoPilotSpeedFromLocalStorage reads as
        // no preferred speed.
        if (!m_isAutoPilotEnabled)
        {
            preferredSpeed = -1;
        }
        LocalStorage.Set(LocalStorageConstants.AUTO_MODE_PREFERRED_SPEED, preferredSpeed, true);
        
        // UpdateAutoPilot only reassigns leader control when the on/off flag actually flipped.
        bool autoPilotStateChanged = (m_isAutoPilotEnabled != oldAutoPilotState);
        UpdateAutoPilot(autoPilotStateChanged);
    }

    /// <summary>
    /// Hands hero to its AI by enabling its NPC FSM and auto-attack, disabling manual Targetting,
    /// and clearing the FSM's Leader so it follows no one. Every other party member then has its
    /// movement stopped.
    /// </summary>
    protected void ActivateHeroAutoPilot(GameObject hero)
    {
        if (hero != null)
        {
            PlayMakerFSM heroAi = PlayMakerUtil.GetPlayMakerFSM(hero, PlayMakerFsmName.NPC);
            if (heroAi)
            {
                heroAi.enabled = true;
            }

            Attack attack = hero.GetComponent<Attack>();
            if (attack)
            {
                attack.AllowTargetIndicator = true;
                attack.AutoAttack = true;
            }

            Targetting targetting = hero.GetComponent<Targetting>();
            if (targetting != null) {
                targetting.enabled = false;
            }

            if (heroAi)
            {
                FsmGameObject fsmLeader = heroAi.FsmVariables.GetFsmGameObject("Leader");
                fsmLeader.Value = null;
            }

            foreach (GameObject heroInParty in m_heroes)
            {
                if (heroInParty != hero)
                {
                    DeActivateHeroAutoPilot(heroInParty);
                }
            }
        }
    }

    /// <summary>
    /// Manual-control settings are restored only for the current leader. Any hero passed in has its
    /// chase target cleared and its movement stopped.
    /// </summary>
    protected void DeActivateHeroAutoPilot(GameObject hero)
    {
        if (hero == null)
        {
            return;
        }

        if (hero == currentHero)
        {
            PlayMakerFSM heroAi = PlayMakerUtil.GetPlayMakerFSM(hero, PlayMakerFsmName.NPC);
            if (heroAi)
            {
                heroAi.enabled = false;
            }

            Attack attack = hero.GetComponent<Attack>();
            if (attack)
            {
                attack.AllowTargetIndicator = true;
                attack.AutoAttack = false;
            }

            Targetting targetting = hero.GetComponent<Targetting>();
            if (targetting != null) {
                targetting.enabled = true;
            }
        }

        Locomotion locomotion = hero.GetComponent<Locomotion>();
        if (locomotion != null)
        {
            locomotion.ChaseTarget = null;
            locomotion.Stop();
        }
    }

    /// <summary>
    /// Empties the party and clears the leader without changing any hero's components or sending
    /// events. It needs SetupHeroes to have run first.
    /// </summary>
    public void Reset()
    {
        m_heroes.Clear();
        m_currentHero = null;
    }

	/// <summary>
	/// Only the web control scheme carries a force-attack flag, so this is false with mobile
	/// controls or before Start adds controls.
	/// </summary>
	public bool isForceAttackEnabled () {
		bool isForceAttackEnabled = false;
		if ( m_controls != null && m_controls is HeroControlsWeb ) {
			isForceAttackEnabled = (m_controls as HeroControlsWeb).forceAttackEnabled;
		}
		return isForceAttackEnabled;
	}
}
