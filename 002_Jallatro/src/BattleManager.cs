using System;
using System.Collections;
using System.Collections.Generic;
using Jallatro;
using Jallatro.Animation;
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using Newtonsoft.Json;
using Parse;
using UnityEngine;

/// <summary>
/// Manages gameplay in battle, such as the amount of time left and overall
/// score.
/// </summary>
public class BattleManager : MonoBehaviour {

  // --- START PUBLIC API ---

  /// <summary>
  /// Get the singleton instance.
  /// </summary>
  public static BattleManager instance {
    get { return m_instance; }
  }

  /// <summary>
  /// Get whether the battle is ready.
  /// </summary>
  public bool isBattleReady {
    get { return m_isBattleReady; }
  }

  /// <summary>
  /// Get whether the battle is complete.
  /// </summary>
  public bool isBattleComplete {
    get { return m_isBattleComplete; }
  }

  /// <summary>
  /// Get whether the guild boss has been ambushed.
  /// </summary>
  public bool isBossTriggered {
    get { return m_isBossTriggered; }
  }

  /// <summary>
  /// Determine if battle has been readied, and is not ready for ending.
  /// </summary>
  public bool isBattleActive {
    get {
      return m_isBattleReady && !m_isBattleComplete;
    }
  }

  /// <summary>
  /// The current arena script attached to the gameplay session.
  /// </summary>
  public Arena arena {
    get {
      if (m_arena == null) {
        m_arena = GameObject.FindObjectOfType<Arena>();
      }
      return m_arena;
    }
  }

  /// <summary>
  /// The current GuildBossBattle script attached to the gameplay session
  /// </summary>
  public GuildBoss guildBoss {
    get {
      if (m_guildBoss == null) {
        m_guildBoss = GameObject.FindObjectOfType<GuildBoss>();
      }
      return m_guildBoss;
    }
  }

  /// <summary>
  /// Fetch the battle manifest from the user manager.
  /// </summary>
  public BattleManifest CurrentManifest {
    get {
      return UserManager.instance.battleManifest;
    }
  }

  /// <summary>
  /// Add modifiers to the level of an item based on the campaign level
  /// upgrades of that item.
  /// </summary>
  public void ApplyCampaignLevelUpgrades(UnitItemModel unitItemModel) {
    CurrentManifest.ApplyCampaignLevelUpgrades(unitItemModel);
  }

  /// <summary>
  /// Adds an game object to be registered in this battle.
  /// Separated from CurrentManifest.RegisterUnitForBattle(GameObject context) because
  /// we need to add TakeDamageBelowHeight and to register the unit in a coroutine.
  /// </summary>
  public void RegisterUnitForBattle(GameObject context) {
    m_unitsPendingRegistration++;
    base.StartCoroutine(RegisterUnit(context));
  }

  /// <summary>
  /// Sets all units to be server validated.
  /// </summary>
  public void RegistrationComplete() {
    base.StartCoroutine(CompleteRegistration());
  }

  /// <summary>
  /// Stat multipliers from ability instance constructable buildings in city.
  /// <weapontype, <stat, value>>
  /// </summary>
  public Dictionary<WeaponType, Dictionary<ItemStat, float>> attackerStatMultipliersFromBuildings { get; private set; }

  /// <summary>
  /// Stat multipliers from ability instance constructable buildings in multiplayer defense.
  /// <weapontype, <stat, value>>
  /// </summary>
  public Dictionary<WeaponType, Dictionary<ItemStat, float>> defenderStatMultipliersFromBuildings { get; private set; }

  /// <summary>
  /// Stat multipliers from building research.
  /// </summary>
  public Dictionary<ItemStat, float> attackerStatMultipliersFromBuildingResearch { get; private set; }

  /// <summary>
  /// Stat multipliers from multiplayer defense building research.
  /// </summary>
  public Dictionary<ItemStat, float> defenderStatMultipliersFromBuildingResearch { get; private set; }

  /// <summary>
  /// Level modifiers from user events.
  /// </summary>
  public Dictionary<string, int> unitLevelModifierFromSchoolUserEvents { get; private set; }

  /// <summary>
  /// Stat multipliers from user events.
  /// </summary>
  public Dictionary<string, Dictionary<ItemStat, float>> unitStatMultipliersFromSchoolUserEvents { get; private set; }

  // --- END PUBLIC API ---

  private void Awake() {
    m_instance = this;
  }

  private void Start() {
    Messenger.AddListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", DestroyableDestroyed);
    Messenger.AddListener("SCENE_READY", SceneReady);
    Messenger.AddListener("BOSS_AMBUSH", BossAmbush);
    Messenger.AddListener("BATTLE_EXIT", BattleExit);

    BattleHelper.instance.PreWarmDooberAssets();
    ObjectPoolManager.instance.PreWarm("gui/widgets/BossAmbushStamp", 1);
  }

  private void OnDestroy() {
    if (Messenger.HasListener("DESTROYABLE_DESTROYED")) {
      Messenger.RemoveListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", DestroyableDestroyed);
    }

    if (Messenger.HasListener("SCENE_READY")) {
      Messenger.RemoveListener("SCENE_READY", SceneReady);
    }

    if (Messenger.HasListener("BOSS_AMBUSH")) {
      Messenger.RemoveListener("BOSS_AMBUSH", BossAmbush);
    }

    if (Messenger.HasListener("BATTLE_EXIT")) {
      Messenger.RemoveListener("BATTLE_EXIT", BattleExit);
    }
  }

  /// <summary>
  /// Check to see if the arena battle has a winner or loser whenever
  /// a destroyable object is killed.
  /// </summary>
  public void DestroyableDestroyedArena(GameObject destroyedGameObject, GameObject killer) {

    if (arena != null) {
      arena.UpdateProgress(destroyedGameObject, killer);
      if (arena.CheckBattleFinished()) {
        m_isBattleComplete = true;
      }
    }
  }

  /// <summary>
  /// OnDestroyableDestroyed callback for guild boss battle.
  /// </summary>
  public void DestroyableDestroyedGuildBoss(GameObject destroyedGameObject, GameObject killer) {
    DestroyableObject destroyable = destroyedGameObject.GetComponent<DestroyableObject>();
    if (m_isBattleComplete == false &&
        guildBoss != null) {
      if (destroyedGameObject == guildBoss.leader) {
        m_isBattleComplete = true;
        ScheduleVictorySequence();
      } else if (destroyable.IsInLayerMask(1 << Layers.HEROES) &&
                 SwapHero.instance &&
                 SwapHero.instance.HasLivingHero() == false) {
        m_isBattleComplete = true;
        StartDefeatSequence();
      }
    }
  }

  /// <summary>
  /// OnDestroyableDestroyed callback for assault battle.
  /// </summary>
  public void DestroyableDestroyedAssault(GameObject destroyedGameObject, GameObject killer) {
    DestroyableObject destroyable = destroyedGameObject.GetComponent<DestroyableObject>();

    //Check for victory condition
    if (m_isBattleComplete == false) {
      KilledGameObjectWinObjective goal = destroyedGameObject.GetComponent<KilledGameObjectWinObjective>();
      if (goal != null) {
        m_isBattleComplete = true;
        ScheduleVictorySequence();
      } else {
        BossBattleEnemyGroup group = GameHelper.GetGameManager().GetComponent<BossBattleEnemyGroup>();
        if (group != null) {
          group.RemoveEnemy(destroyedGameObject.gameObject);
          int enemyCount = group.GetEnemyCount();
          if (enemyCount <= 0 && group.HasTriggered()) {
            m_isBattleComplete = true;
            ScheduleVictorySequence();
          }
        }
      }
    }

    //Check for defeat condition
    if (m_isBattleComplete == false &&
        destroyable.IsInLayerMask(1 << Layers.HEROES) &&
        SwapHero.instance &&
        SwapHero.instance.HasLivingHero() == false) {
      m_isBattleComplete = true;
      StartDefeatSequence();
    }
  }

  /// <summary>
  /// OnDestroyableDestroyed callback, is called anytime a destroyable object
  /// is destroyed.
  /// </summary>
  public void DestroyableDestroyed(GameObject destroyedGameObject, GameObject killer) {
    if (CurrentManifest.isArenaBattle) {
      DestroyableDestroyedArena(destroyedGameObject, killer);
    } else if (CurrentManifest.isGuildBossBattle) {
      DestroyableDestroyedGuildBoss(destroyedGameObject, killer);
    } else {
      DestroyableDestroyedAssault(destroyedGameObject, killer);
    }

  }

  private void TurnHeroesToCamera() {
    Vector3 lookAt = CameraUtil.GetMainCamera().gameObject.transform.position;
    // The camera is at location y=20 but to better align with the heroes turtle heads we should
    // lookAt a y position of 0.5
    lookAt.y = 0.5f;
    if (SwapHero.instance) {
      foreach (GameObject hero in SwapHero.instance.heroes) {
        if (hero != null) {
          hero.transform.LookAt(lookAt);
        }
      }
    }
  }

  /// <summary>
  /// To give the client a better experience, schedule the victory
  /// animation sequence, so the player gets a moment to see the
  /// enemy boss or the last few enemies fall before hand.
  /// </summary>
  public void ScheduleVictorySequence() {
    if (!m_hasScheduledVictorySequence) {
      m_hasScheduledVictorySequence = true;
      Invoke("StartVictorySequence", 0.4f);
      GameObject billboardsContainer = GameObject.FindGameObjectWithTag("billboard_camera");
      if (billboardsContainer) {
        billboardsContainer.SetActive(false);
      }
      if (CurrentManifest.isGuildBossBattle && guildBoss != null) {
        guildBoss.RecordGuildBossProgress();
      }
    }
  }

  /// <summary>
  /// Updates the amount of time left in the battle
  /// </summary>
  public void UpdateBattleTimeLeft(float deltaTime) {
    if (m_isBattleReady && !m_isBattleComplete && CurrentManifest != null && !CurrentManifest.hasNoTimeLimit) {      
      m_battleTimeLeft -= deltaTime;
      if (HUDManager.instance != null) {
        HUDManager.instance.UpdateBattleTimer(m_battleTimeLeft);
      }
      if (m_battleTimeLeft < 0.0f) {
        m_isBattleComplete = true;
        m_battleTimeUp = true;
        StartTimeUpSequence();
      }
    }
  }

  /// <summary>
  /// SceneReady is a Messenger event. Sent from the camera controller when it
  /// is done with the intro animation.
  /// </summary>
  private void SceneReady() {
    BattleManifest battleManifest = UserManager.instance.battleManifest;
    if (battleManifest.IsFTUECampaign()) {
      //no intro dialog for FTUE
      Invoke("OnBattleReady", START_DIALOG_DELAY);
    } else {
      Invoke("DisplayBattleStartDialog", START_DIALOG_DELAY);
    }
  }

  /// <summary>
  /// BossAmbush is a Messenger event. Sent from ActionBossAmbush when the boss 
  /// enemies are spawned mid battle.
  /// </summary>
  private void BossAmbush() {
    DisplayBossAmbushDialog();
    m_isBossTriggered = true;
  }

  private void StartTimeUpSequence() {

    if (!m_hasStartedTimeUpSequence) {
      m_hasStartedTimeUpSequence = true;

      DisplayBattleTimeUpDialog();

      if (TimeScaleManager.instance.HasGameTimeScale(TimeScaleID.AUTO_PILOT)) {
        TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.AUTO_PILOT);
      }

      //Record damage progress in Guild Boss
      if (CurrentManifest.isGuildBossBattle && guildBoss != null) {
        guildBoss.RecordGuildBossProgress();
      }
    }
  }

  /// <summary>
  /// Called when the player loses.
  /// </summary>
  public void StartDefeatSequence() {
    if (!m_hasStartedDefeatSequence) {
      m_hasStartedDefeatSequence = true;
      if (CurrentManifest.isGuildBossBattle && guildBoss != null) {
        guildBoss.RecordGuildBossProgress();
      }
      PlayMakerUtil.SendGlobalEvent("WIN_OBJECTIVE_INCOMPLETE");
      StartCleanup();
      PlayAnimationOnGameObjectsWithLayerAndStopMovement("Death", Layers.HEROES);
      PlayAnimationOnGameObjectsWithLayerAndStopMovement("Victory", Layers.GUARDIANS);
      UltraSoundManager.instance.StopAllLoops();
      UltraSoundManager.instance.PlayClip(AudioClipName.Defeat);
    }
  }

  /// <summary>
  /// Called when the player presses the surrender button.
  /// Requires special, surrendering logic.
  /// </summary>
  public void StartSurrenderSequence() {
    m_isSurrender = true;
    StartDefeatSequence();
  }

  private void StartVictorySequence() {
    if (!m_hasStartedVictorySequence) {
      m_hasStartedVictorySequence = true;
      PlayMakerUtil.SendGlobalEvent("WIN_OBJECTIVE_COMPLETE");
      StartCleanup();
      PlayAnimationOnGameObjectsWithLayerAndStopMovement("Victory", Layers.HEROES);
      PlayAnimationOnGameObjectsWithLayerAndStopMovement("Death", Layers.GUARDIANS);
      TurnHeroesToCamera();
      UltraSoundManager.instance.StopAllLoops();
      UltraSoundManager.instance.PlayClip(AudioClipName.Victory);
    }
  }

  /// <summary>
  /// Hides the battle HUD and disables controls, guards and heroes.
  /// </summary>
  /// <param name="disableAutoPilotTimeScale">Whether to disable autopilot time scale.</param>
  public void StartCleanup(bool disableAutoPilotTimeScale = true) {
    if (HUDManager.instance) {
      HUDManager.instance.BattleHUDPanel.SetActive(false);
    }
    DisableGuards();
    DisableControls();
    DisableHeroes();
    if (disableAutoPilotTimeScale) {
      if (TimeScaleManager.instance.HasGameTimeScale(TimeScaleID.AUTO_PILOT)) {
        TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.AUTO_PILOT);
      }
    }
  }

  private void ChangeToDefeatCamera() {
    GameObjectUtil.DestroyComponent<SNCameraController>(CameraUtil.GetMainCamera().gameObject, false);
    CameraUtil.GetMainCamera().gameObject.AddComponent<LoseCameraController>();
  }

  /// <param name="animation">The name of the animation to play</param>
  /// <param name="layer">The layer to filter game objects with</param>
  public void PlayAnimationOnGameObjectsWithLayerAndStopMovement(string animation, int layer) {
    List<GameObject> gameObjects = GameObjectUtil.FindGameObjectsWithLayer(layer);
    for (int i = 0; i < gameObjects.Count; i++) {
      GameObject go = gameObjects[i];

      DestroyableObject destroyable = go.GetComponent<DestroyableObject>();
      if (destroyable != null) {
        destroyable.HideHealthBar();
      }

      //Don't let units attack anymore
      Attack attack = go.GetComponent<Attack>();
      if (attack) {
        attack.Cancel();
      }

      //Play an animation on the unit
      Animator animator = go.GetComponent<Animator>();
      if (animator != null && destroyable && !destroyable.destroyed) {
        animator.SetFloat("Speed", 0);
        animator.Play(animation);
      }
    }
  }

  //turns off controls so that heroes stop moving
  private void DisableControls() {
    GameObject hero = GameObject.Find("_hero");
    GameObjectUtil.DestroyComponent<HeroControls>(hero, false);

    //Hide the joystick
    GameObject joystick = GameObject.Find("joystick");
    Destroy(joystick);
  }

  //Turns off input and melee animations for the heroes
  private void DisableHeroes() {
    List<GameObject> heroes = GameObjectUtil.FindGameObjectsWithLayer(Layers.HEROES);
    for (int i = 0; i < heroes.Count; i++) {
      GameObject go = heroes[i];
      GameObjectUtil.GetOrCreateComponent<AnimationListenerSquelcher>(go);
      GameObjectUtil.DestroyComponent<Attack>(go, false);
      DestroyableObject destroyable = go.GetComponent<DestroyableObject>();
      if (destroyable != null) {
        destroyable.HideHealthBar();
        destroyable.showHealthBar = false;
      }
    }
  }

  //Turns off input and melee animations for the guardians
  private void DisableGuards() {
    List<GameObject> guards = GameObjectUtil.FindGameObjectsWithLayer(Layers.GUARDIANS);
    for (int i = 0; i < guards.Count; i++) {
      GameObject go = guards[i];
      GameObjectUtil.GetOrCreateComponent<AnimationListenerSquelcher>(go);
      GameObjectUtil.DestroyComponent<Attack>(go, false);
      GameObjectUtil.DestroyComponent<Locomotion>(go, false);
      GameObjectUtil.DestroyComponent<ConstructableObjectBehaviour>(go, false);
    }
  }

  private void OnBattleReady() {
    if (SwapHero.instance) {
      SwapHero.instance.OnBattleReady(!UserManager.instance.battleManifest.IsFTUECampaign());
    }
    if (HUDManager.instance != null) {
      HUDManager.instance.ShowTopBattleBar();
      if (GameUtil.IsUsingMobileControls() && UserManager.instance.battleManifest.IsFTUECampaign()) {
        HUDManager.instance.ActivateTapAttackHint();
    }
    }
    if (CurrentManifest != null && !CurrentManifest.hasNoTimeLimit) {
      // set battle duration
      if (CurrentManifest.isGuildBossBattle) {
        m_battleTimeLeft = BattleHelper.instance.GetGuildBossBattleDuration();
      } else {
        m_battleTimeLeft = BattleHelper.instance.GetBattleDuration();
      }
    }
    m_isBattleReady = true;
    PlayMakerUtil.SendGlobalEvent("BATTLE_READY");
  }

  private void OnBossReady() {
    PlayMakerUtil.SendGlobalEvent("BOSS_READY");
  }

  private void OnTimeUpSequenceOver() {
    StartDefeatSequence();
  }

  /// <summary>
  /// Called when the user loses in battle.
  /// </summary>
  public void OnDefeat() {
    OnBattleComplete(false);
  }

  /// <summary>
  /// Called when the user wins in battle.
  /// </summary>
  public void OnVictory() {
    OnBattleComplete(true);
  }

  /// <summary>
  /// Called when the boss sequence is complete.
  /// </summary>
  private void OnBattleComplete(bool isVictory) {
    // Get a list of all the hero objects that are still alive and match a unit in the current squad
    List<GameObject> livingHeroGameObjects = new List<GameObject>();
    livingHeroGameObjects.AddRange(SwapHero.instance.heroes);
    UnitItemModel[] squad = SquadManager.instance.GetSquadUnitModels();
    List<string> squadAndDeadStatus = new List<string>();
    for (int i = 0; i < squad.Length; i++) {
      UnitItemModel item = squad[i];
      // If no unit item model at spot in squad, then next
      if (item == null) {
        continue;
      }
      // Create Dictionary for unit item properties along with a novel one for "dead"
      Dictionary<string, string> unitStats = new Dictionary<string, string>();
      unitStats["name"] = item.name;
      unitStats["rank"] = item.rank.ToString();
      unitStats["level"] = item.level.ToString();
      unitStats["dead"] = "true";
      // Update Dictionary if hero is still alive and remove hero from living hero list
      for (int h = livingHeroGameObjects.Count - 1; h >= 0; h--) {
        UnitItemModel heroItemModel = ItemUtil.GetItemModel(livingHeroGameObjects[h], false) as UnitItemModel;
        if (heroItemModel != null &&
            heroItemModel.name == item.name &&
            heroItemModel.rank == item.rank &&
            heroItemModel.level == item.level) {
          unitStats["dead"] = "false";
          livingHeroGameObjects.RemoveAt(h);
        }
      }
      // Convert unitStats Dictionary into JSON string and add to squadAndDeadStatus list
      squadAndDeadStatus.Add(JsonConvert.SerializeObject(unitStats));
    }

    CurrentManifest.EndBattle(isVictory, m_battleTimeUp, m_isSurrender);

    if (CurrentManifest.isCampaignBattle) {
      if (isVictory) {
        if (!CurrentManifest.IsFTUECampaign()) {
          //Update campaign status
          int earned = CurrentManifest.campaignStars;
          if (earned >
              CampaignHelper.instance.GetStarsEarnedOnLevel(CurrentManifest.campaignName, CurrentManifest.campaignLevel)) {
            CampaignHelper.instance.SetStarsEarnedOnLevel(CurrentManifest.campaignName, 
                                                          CurrentManifest.campaignLevel, 
                                                          earned);
          }

          //Update campaign battle achievements
          AchievementManager.instance.IncrementUserAchievement("WinPVE", 1);
          if (CurrentManifest.campaignName == "campaign_default") {
            AchievementManager.instance.SetMaxUserAchievement("MaxLevelWon_" + CurrentManifest.campaignName, 
                                                              CurrentManifest.campaignLevel);
            AchievementManager.instance.SetMaxUserAchievement("StarsEarned_" + CurrentManifest.campaignName, 
                                                              CampaignHelper.instance.GetTotalStarsEarned(CurrentManifest.campaignName));
          }

          ObjectiveHelper.instance.IncrementTriggerObjectives("CampaignLevelWon_" + CurrentManifest.campaignName + 
                                                              "_" + CurrentManifest.campaignLevel, 1);
          ObjectiveHelper.instance.IncrementTriggerObjectives("CampaignBattleWon_" + CurrentManifest.campaignName, 1);

          //Update squad win objectives
          SquadManager.instance.UpdateSquadBasedWinObjectives(false, 1);

          //Update user campaign information
          Dictionary<string, object> parameters = new Dictionary<string, object>()
                      {
                        {"objectId", CurrentManifest.battleId},
                        {"collectedResources", JsonConvert.SerializeObject(CurrentManifest.collectedResources)},
                        {"collectedLoot", JsonConvert.SerializeObject(CurrentManifest.collectedLoots)},
                      };
          Transaction transaction = new Transaction("OnCampaignLevelVictory",
                                                    parameters,
                                                    OnCampaignLevelVictoryTransactionResult) {
                                                      metadataValidationType = Transaction.MetadataValidationType.AfterSuccess,
                                                    };
          TransactionManager.instance.AddTransaction(transaction);

          //Immediately update the client
          CurrentManifest.ApplyCollectedResources();
        }

        FTUEManager.instance.OnBattleComplete(CurrentManifest, isVictory);
      } else {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("objectId", CurrentManifest.battleId);
        TransactionManager.instance.AddTransaction(new Transaction("OnCampaignLevelDefeat",
                                                                   parameters,
                                                                   OnCampaignLevelDefeatTransaction));
      }
    } else if (CurrentManifest.isPVPBattle && !string.IsNullOrEmpty(CurrentManifest.battleId)) {
      if (isVictory) {
        if (CurrentManifest.isArenaBattle) {
          ObjectiveHelper.instance.IncrementTriggerObjectives("WinPVPArena");
        } else {
          AchievementManager.instance.IncrementUserAchievement("WinPVP", 1);
          //Update squad win objectives
          SquadManager.instance.UpdateSquadBasedWinObjectives(true, 1);
        }
      } else {
        //Revert client collected rewards backs without getting it from the server.        
        CurrentManifest.collectedLoots.Clear();
        CurrentManifest.collectedResources.Clear();
      }

      //Update User's Current Tournament stats
      CurrentManifest.userTournamentPointsDelta = UserTournamentHelper.instance.GetUserTournamentPointsDelta(isVictory);

      Dictionary<string, object> parameters = new Dictionary<string, object>()
                  {
                    {"objectId", CurrentManifest.battleId},
                    {"timestamp", TimeHelper.instance.serverTime},
                    {"victory", isVictory},
                    {"squad", JsonConvert.SerializeObject(squadAndDeadStatus)},
                    {"collectedResources", JsonConvert.SerializeObject(CurrentManifest.collectedResources)},
                    {"collectedLoot", JsonConvert.SerializeObject(CurrentManifest.collectedLoots)},
                  };
      Transaction transaction = new Transaction("OnBattleComplete",
                                                parameters,
                                                OnBattleCompleteResult) {
                                                  metadataValidationType = Transaction.MetadataValidationType.AfterSuccess,
                                                };
      TransactionManager.instance.AddTransaction(transaction);

      //Immediately update the client
      CurrentManifest.ApplyCollectedResources();
    } else if (CurrentManifest.isGuildMemberMockBattle) {
      // Mock defend won -> win!
      if (isVictory && GuildManager.instance.mockAttackGuildMember != null) {
        string mockedUsername = GuildManager.instance.mockAttackGuildMember.username;
        GuildManager.instance.SendGuildChat(GuildChatType.GuildMemberMockAttackVictory, mockedUsername);
        GuildManager.instance.mockAttackGuildMember = null;
      }
      //Go back to the guild member list
      IdleAction action = new DisplayGuildMembersDialogIdleAction();
      IdleActionManager.instance.QueueAction(action);
    } else if (CurrentManifest.isGuildBossBattle && guildBoss != null) {
      guildBoss.GuildBossBattleComplete(isVictory);
    }

    DisplayBattleResultsStamp(isVictory);
  }

  private void OnBattleCompleteResult(TransactionResult result) {
    if (result.data is Dictionary<string, object>) {
      Dictionary<string, object> info = result.data as Dictionary<string, object>;
      //Update user metadata
      if (info.ContainsKey("metadata")) {
        ProcessUserMetadataFromTransactionResult(info["metadata"] as ParseObject, false);
      }

      //Update client loot
      if (info.ContainsKey("loot")) {
        ProcessLootsFromTransactionResult(info["loot"] as List<object>);
      }

      if (UserTournamentManager.instance.initialized && !UserTournamentManager.instance.disabled) {
        if (info.ContainsKey("currentTournament")) {
          //UserTournament object that was saved to the parse database
          ParseObject currentTournament = info["currentTournament"] as ParseObject;
          if (currentTournament != null) {
            UserTournamentModel parsedUserTournament = new UserTournamentModel(currentTournament);
            //Client check if same tournament before updating values
            if (UserTournamentManager.instance.currentTournament.objectId == parsedUserTournament.objectId) {
              UserTournamentManager.instance.currentTournament.points = parsedUserTournament.points;
            }
          }
        }
        if (info.ContainsKey("tournamentPointsDelta")) {
          CurrentManifest.userTournamentPointsDelta = Convert.ToInt32(info["tournamentPointsDelta"]);
        }
      }

      //Update bundle status
      IAPManager.instance.UpdateBundleStatus();
    }
  }

  private void OnCampaignLevelVictoryTransactionResult(TransactionResult result) {
    if (result.data as Dictionary<string, object> != null &&
        (result.data as Dictionary<string, object>).ContainsKey("metadata")) {
      ProcessUserMetadataFromTransactionResult((result.data as Dictionary<string, object>)["metadata"] as ParseObject, true);
    }

    //Update client loot
    if (result.data as Dictionary<string, object> != null &&
        (result.data as Dictionary<string, object>).ContainsKey("loots")) {
      ProcessLootsFromTransactionResult((result.data as Dictionary<string, object>)["loots"] as List<object>);
    }

    //Update bundle status
    IAPManager.instance.UpdateBundleStatus();
  }

  private void OnCampaignLevelDefeatTransaction(TransactionResult result) {
    if (result.data as Dictionary<string, object> != null &&
        (result.data as Dictionary<string, object>).ContainsKey("metadata")) {
      ProcessUserMetadataFromTransactionResult((result.data as Dictionary<string, object>)["metadata"] as ParseObject, true);
    }
  }


  private void ProcessUserMetadataFromTransactionResult(ParseObject metadataParseObject, bool isCampaignBattle) {
    if (isCampaignBattle) {
      if (metadataParseObject.ContainsKey("pveConsecutiveWins")) {
        UserHelper.instance.SetPVEConsectiveWins(metadataParseObject.Get<int>("pveConsecutiveWins"));
      }
    } else {
      if (metadataParseObject.ContainsKey("tier")) {
        UserHelper.instance.SetTier(metadataParseObject.Get<int>("tier"));
      }
      if (metadataParseObject.ContainsKey("medals")) {
        UserHelper.instance.SetMedals(metadataParseObject.Get<int>("medals"));
      }
      if (metadataParseObject.ContainsKey("consecutiveWins")) {
        UserHelper.instance.SetConsecutiveWins(metadataParseObject.Get<int>("consecutiveWins"));
      }
    }

    RatingsManager.instance.RequestRatingFlow("BattleComplete");
  }

  private void ProcessLootsFromTransactionResult(List<object> lootObjects) {
    if (lootObjects != null) {
      List<LootModel> loots = new List<LootModel>();
      if (lootObjects.Count > 0) {
        foreach (object o in lootObjects) {
          if (o is Dictionary<string, object>) {
            LootModel lootModel = LootUtil.ConvertLoot(o as Dictionary<string, object>);
            if (lootModel != null) {
              loots.Add(lootModel);
            }
          }
        }
        LootHelper.instance.ApplyLoots(loots, true);
      }
      CurrentManifest.ApplyLoot(loots);
    }
  }

  private void DisplayBattleResultsStamp(bool isVictory) {
    GameObject go = UltraAssetManager.Instantiate("gui/widgets/BattleResultsStamp");
    BattleResultsStampWidget stamp = go.GetComponent<BattleResultsStampWidget>();
    if (stamp != null) {
      stamp.Populate(isVictory, CurrentManifest);
    }
  }

  /// <summary>
  /// Called when the model is exited (the stamp is dismissed)
  /// </summary>
  private void BattleExit() {
    if (CurrentManifest.isGuildBossBattle) {
      DialogManager.instance.StackDialog<GuildBossCompleteDialog>();
    } else {
      //PVE victory -> show first mission complete dialog
      //PVE death -> start game
      //Everything else (PVE post-FTUE or PVP & FTUE multi) go to user city
      string stampId = string.Empty;
      if (CurrentManifest.isVictory) {
        stampId = "win";
      } else if (CurrentManifest.isBattleTimeUp) {
        stampId = "lose_time";
      } else if (CurrentManifest.isSurrender) {
        stampId = "surrender";
      } else {
        stampId = "lose_defeat";
      }
      SessionManager.instance.PlayEnds(stampId);

      if (CurrentManifest.isVictory) {
        if (CurrentManifest.isCampaignBattle ||
            CurrentManifest.isPVPBattle) {
          DialogManager.instance.StackDialog<MissionCompleteDialog>();
        } else {
          UltraLoadManager.LoadLevel("user_city");
        }
      } else {
        if (FTUEManager.instance.IsFTUECampaignDone() == false) {
          //Go back to start of FTUE
          UltraLoadManager.LoadLevel("start_game");
        } else {
          // unlock attack button and display its dialog
          if (FTUEManager.instance.AreAllBasicFTUEsDone()) {
            IdleAction action = new DisplayAttackDialogIdleAction() {
              priority = int.MaxValue
            };
            IdleActionManager.instance.QueueAction(action, true);
          }
          UltraLoadManager.LoadLevel("user_city");
        }
      }
    }

    TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.END_BATTLE);
  }

  private void DisplayBattleStartDialog() {
    GameObject go = UltraAssetManager.Instantiate("gui/widgets/BattleStartStamp");
    BattleStartStampWidget stamp = go.GetComponent<BattleStartStampWidget>();
    if (stamp != null) {
      stamp.Populate(OnBattleReady);
    } else {
      Debug.LogError("BattleManager error: unable to load BattleStartStamp.");
      //Something went wrong, show the player the battle
      OnBattleReady();
    }
  }

  private void DisplayBossAmbushDialog() {
    GameObject go = ObjectPoolManager.instance.Get("gui/widgets/BossAmbushStamp");
    BossAmbushStampWidget stamp = go.GetComponent<BossAmbushStampWidget>();
    if (stamp != null) {
      stamp.Populate(OnBossReady);
    } else {
      Debug.LogError("BattleManager error: unable to load BossAmbushStamp.");
      //Something went wrong, show the player the battle
      OnBossReady();
    }

    UltraSoundManager.instance.StopAllLoops();
    UltraSoundManager.instance.PlayClip(AudioClipName.BossBattle, true);
  }

  private void DisplayBattleTimeUpDialog() {
    GameObject go = UltraAssetManager.Instantiate("gui/widgets/BattleTimeUpStamp");
    BattleTimeUpStampWidget stamp = go.GetComponent<BattleTimeUpStampWidget>();
    if (stamp) {
      stamp.Populate(OnTimeUpSequenceOver);
    } else {
      Debug.LogError("BattleManager error: unable to load BattleTimeUpStamp.");
      //Something wen't wrong, move onto the defeat phase
      OnTimeUpSequenceOver();
    }
  }

  /// <summary>
  /// Called by MissionScene.
  /// </summary>
  /// <param name="gos">A list of game objects to configure.</param>
  public void ConfigureCityForBattle(List<GameObject> gos) {
    foreach (GameObject go in gos) {
      // Defender units
      ItemType type = ItemUtil.GetItemType(go, false);
      if (type == ItemType.UnitItem) {
        go.layer = Layers.GUARDIANS;
      }
    }
  }

  /// <summary>
  /// Refresh stats multipliers (from ConstructableObjectBehaviour)
  /// </summary>
  public void RefreshStatMultipliersFromBuildings() {
    attackerStatMultipliersFromBuildings = ItemHelper.instance.GetStatMultipliersFromBuildings();
    defenderStatMultipliersFromBuildings = ItemHelper.instance.GetStatMultipliersFromBuildings(CurrentManifest.defenderItems);
  }
  
  public void AddUnitStatsModifierFromBuildings(GameObject unit) {
    string source = string.Empty;
    Dictionary<WeaponType, Dictionary<ItemStat, float>> multipliers = null;
    switch (unit.layer) {
      case Layers.GUARDIANS:
        multipliers = defenderStatMultipliersFromBuildings;
        source = "BuffBuildingBehaviour_Defender";
        break;
      case Layers.HEROES:
        multipliers = attackerStatMultipliersFromBuildings;
        source = "BuffBuildingBehaviour_Attacker";
        break;
      default:
        Debug.LogWarning("AddUnitStatsModifierFromBuildings " + unit.name +": unit layer is not supported.");
        break; 
    }  
    if (multipliers == null || multipliers.Count == 0) {
      return;
    }

    //Get unit type
    ItemModel unitItemModel = ItemUtil.GetItemModel(unit, false);
    if (unitItemModel == null) {
      Debug.LogWarning("AddUnitStatsModifierFromBuildings " + unit.name +": ItemModel is null.");
      return;
    }

    ItemConfig unitConfig = ItemUtil.GetItemConfig(unitItemModel.name);
    if (unitConfig == null) {
      Debug.LogWarning("AddUnitStatsModifierFromBuildings " + unit.name +": ItemConfig is null.");
      return;
    }

    UnitStatsModifier modifier = null;
    
    WeaponType[] weaponTypesToCheck = new WeaponType[] {WeaponType.All, unitConfig.WeaponType};

    //Apply multipliers with matching weapon types
    foreach (WeaponType weaponType in weaponTypesToCheck) {
      Dictionary<ItemStat, float> statMultipliers = null;
      multipliers.TryGetValue(weaponType, out statMultipliers);

      if (statMultipliers != null) {
        foreach (ItemStat stat in statMultipliers.Keys) {
          float multiplier = 0.0f;
          statMultipliers.TryGetValue(stat, out multiplier);

          if (multiplier > 0) {
            if (modifier == null) {
              modifier = unit.AddComponent<UnitStatsModifier>();
              modifier.source = source;
            }

            float currentModifierValue = (float)ReflectionUtil.GetFieldOrPropertyValue(modifier, stat.ToString());//get pre-existing modifier value, in case multiple sources deal with same stat
            float newModifierValue = currentModifierValue + (multiplier / 100);//convert int to %

            ReflectionUtil.SetFieldOrPropertyValue(modifier, stat.ToString(), newModifierValue);
          }
        }
      }      
    }

    //Save modifier
    if (modifier != null) {
      modifier.Attach(null, unit);

      UnitStats itemStats = ItemUtil.GetItemStats(unit, false) as UnitStats;
      if (itemStats != null) {
        itemStats.ResetHitAndSpellPoints();
      }
    }
  }


  public void RefreshStatMultipliersFromBuildingResearch() {
    attackerStatMultipliersFromBuildingResearch = BuildingResearchHelper.instance.GetUnitStatMultipliers(BuildingResearchHelper.instance.GetBuildingsLevels());
    defenderStatMultipliersFromBuildingResearch = BuildingResearchHelper.instance.GetUnitStatMultipliers(CurrentManifest.defenderResearchLevels);
  }

  public void AddUnitStatsModifierFromBuildingResearch(GameObject unit) {
    string source = string.Empty;
    Dictionary<ItemStat, float> multipliers = null;
    switch (unit.layer) {
      case Layers.GUARDIANS:
        multipliers = defenderStatMultipliersFromBuildingResearch;
        source = "BuildingResearch_Defender";
        break;
      case Layers.HEROES:
        multipliers = attackerStatMultipliersFromBuildingResearch;
        source = "BuildingResearch_Attacker";
        break;
      default:
        Debug.LogWarning("AddUnitStatsModifierFromBuildingResearch " + unit.name + ": unit layer is not supported.");
        break;
    }        

    UnitStatsModifier modifier = null;        

    //Apply multipliers (only 1 multiplier per stat possible)    
    if (multipliers != null && multipliers.Count > 0) {
      foreach (ItemStat stat in multipliers.Keys) {
        float multiplier = multipliers[stat];
        if (multiplier > 0) {
          if (modifier == null) {
            modifier = unit.AddComponent<UnitStatsModifier>();
            modifier.source = source;
          }
          ReflectionUtil.SetFieldOrPropertyValue(modifier, stat.ToString(), multiplier);
        }        
      }
    }

    //Save modifier    
    if (modifier != null) {
      modifier.Attach(null, unit);

      UnitStats itemStats = ItemUtil.GetItemStats(unit, false) as UnitStats;
      if (itemStats != null) {
        itemStats.ResetHitAndSpellPoints();
      }
    }
  }

  public void RefreshUserEventSchoolBonuses() {    
    Dictionary<string, Dictionary<string, object>> schoolBonuses = UserEventHelper.instance.GetActiveSchoolBonuses();
    if (schoolBonuses != null) {
      foreach (string school in schoolBonuses.Keys) {
        Dictionary<string, object> schoolBonus = schoolBonuses[school];
        if (schoolBonus != null) {
          foreach (string d in schoolBonus.Keys) {
            object value = schoolBonus[d];

            if (d == "UnitLevel") {
              if (unitLevelModifierFromSchoolUserEvents == null) {
                unitLevelModifierFromSchoolUserEvents = new Dictionary<string, int>();
              }
              unitLevelModifierFromSchoolUserEvents.Add(school, Convert.ToInt32(value));
            } else if (d.IndexOf("UnitStat") == 0) {
              ItemStat stat = EnumUtil.Parse<ItemStat>(d.Replace("UnitStat", string.Empty));
              if (stat != ItemStat.None) {
                if (unitStatMultipliersFromSchoolUserEvents == null) {
                  unitStatMultipliersFromSchoolUserEvents = new Dictionary<string, Dictionary<ItemStat, float>>();
                }

                Dictionary<ItemStat, float> multipliers = null;
                if (!unitStatMultipliersFromSchoolUserEvents.TryGetValue(school, out multipliers)) {
                  multipliers = new Dictionary<ItemStat, float>();
                  unitStatMultipliersFromSchoolUserEvents.Add(school, multipliers);
                }
                multipliers.Add(stat, 1.0f + Convert.ToSingle(value));
              }
            }
          }
        }
      }
    }
  }

  public void ApplyUserEventSchoolBonuses(GameObject unit) {   
    if (unitLevelModifierFromSchoolUserEvents != null || unitStatMultipliersFromSchoolUserEvents != null) {
      ItemStats itemStats = ItemUtil.GetItemStats(unit, false);
      string[] schools = ItemUtil.GetItemSchools(itemStats.model.name);
      if (schools != null) {
        foreach (string school in schools) {
          //Apply unit level modifier
          if (unitLevelModifierFromSchoolUserEvents != null) {
            int levelModifier = 0;
            if (unitLevelModifierFromSchoolUserEvents.TryGetValue(school, out levelModifier)) {
              if (levelModifier > itemStats.bonusLevel) {
                itemStats.bonusLevel = levelModifier;
              }
            }
          }

          //Apply unit stats modifier
          if (unitStatMultipliersFromSchoolUserEvents != null) {            
            Dictionary<ItemStat, float> multipliers = null;
            if (unitStatMultipliersFromSchoolUserEvents.TryGetValue(school, out multipliers)) {
              UnitStatsModifier modifier = null;              

              if (multipliers != null && multipliers.Count > 0) {
                foreach (ItemStat stat in multipliers.Keys) {
                  float multiplier = multipliers[stat];
                  if (multiplier > 0) {
                    if (modifier == null) {
                      modifier = unit.AddComponent<UnitStatsModifier>();
                      modifier.source = "UserEvent" + school;
                    }
                    ReflectionUtil.SetFieldOrPropertyValue(modifier, stat.ToString(), multiplier);
                  }
                }
              }

              if (modifier != null) {
                modifier.Attach(null, unit);
              }
            }
          }
        }
      }
    } 
  }

  public void AddUnitStatsModifiers(GameObject unit) {
    AddUnitStatsModifierFromBuildings(unit);
    AddUnitStatsModifierFromBuildingResearch(unit);
    ApplyUserEventSchoolBonuses(unit);
  }

  private IEnumerator RegisterUnit(GameObject go) {
    yield return new WaitForEndOfFrame();

    if (go) {
      GameObjectUtil.GetOrCreateComponent<TakeDamageBelowHeight>(go);
    }
    
    CurrentManifest.RegisterUnitForBattle(go);    
    m_unitsPendingRegistration--;
  }

  private IEnumerator CompleteRegistration() {
    //Wait for pending registrations to complete first
    while (m_unitsPendingRegistration > 0) {
      yield return new WaitForEndOfFrame();
    }
    m_unitsPendingRegistration = 0;

    //Set units as "server validated
    CurrentManifest.RegistrationCompleted();
  }

  /// <summary>
  /// DEBUG (SERVER SIDE)
  /// </summary>
  public void DestroyGuardians() {
    List<GameObject> guards = GameObjectUtil.FindGameObjectsWithLayer(Layers.GUARDIANS);
    for (int i = 0; i < guards.Count; i++) {
      DestroyableObject destroyable = guards[i].GetComponent<DestroyableObject>();
      if (destroyable != null) {
        destroyable.Attacked(new DamageInfo(SwapHero.instance.currentHero, 1000000.0f));
      }
    }
  }

  /// <summary>
  /// DEBUG (SERVER SIDE)
  /// </summary>
  public void DestroyBossAndKeepSpawns() {
    List<GameObject> guards = GameObjectUtil.FindGameObjectsWithLayer(Layers.GUARDIANS);
    for (int i = 0; i < guards.Count; i++) {
      GameObject go = guards[i];
      if (go.GetComponent<KilledGameObjectWinObjective>() != null) {
        DestroyableObject destroyable = go.GetComponent<DestroyableObject>();
        if (destroyable != null) {
          destroyable.Attacked(new DamageInfo(SwapHero.instance.currentHero, 1000000.0f));
        }
      }
    }

    GameObject user_city = GameObject.FindGameObjectWithTag("user_city");
    SpawnPoint[] spawnPoints = user_city.GetComponentsInChildren<SpawnPoint>();
    foreach (SpawnPoint spawnPoint in spawnPoints) {
      if (spawnPoint.IsBoss) {
        GameObject go = spawnPoint.spawnedUnit;
        DestroyableObject destroyable = go.GetComponent<DestroyableObject>();
        if (destroyable != null) {
          destroyable.Attacked(new DamageInfo(SwapHero.instance.currentHero, 1000000.0f));
        }
      }
    }

    BossBattleEnemyGroup group = GameHelper.GetGameManager().GetComponent<BossBattleEnemyGroup>();
    if (group != null) {
      group.KillAllEnemies();
    }
  }
  

  public void PauseBattle() {
    if (TimeScaleManager.instance.activeGameMutex != TimeScaleID.PAUSE_GAME) {      
      TimeScaleManager.instance.AddGameTimeScale(TimeScaleID.PAUSE_GAME, 0.0f);
      DialogManager.instance.DisplayDialog<PauseDialog>();
    }
  }
  
  public void UnpauseBattle() {    
    TimeScaleManager.instance.RemoveGameTimeScale(TimeScaleID.PAUSE_GAME);
  }

  // --- START PRIVATE SECTION ---

  [Range(0f, 1f)]
  public float KeepPercentageBuffer = 0.15f;

  private static BattleManager m_instance;

  private const float START_DIALOG_DELAY = 0.3f;
  private const float DEFEAT_DIALOG_DELAY = 2.0f;
  private const float VICTORY_DIALOG_DELAY = 1.8f;
  private float m_battleTimeLeft = float.MaxValue;
  private bool m_isBattleReady = false;
  private bool m_isBattleComplete = false;
  private bool m_isBossTriggered = false;
  private bool m_hasScheduledVictorySequence = false;
  private bool m_hasStartedVictorySequence = false;
  private bool m_hasStartedTimeUpSequence = false;
  private bool m_hasStartedDefeatSequence = false;
  private bool m_battleTimeUp = false;
  private bool m_isSurrender = false;
  private int m_unitsPendingRegistration = 0;

  private Arena m_arena;
  private GuildBoss m_guildBoss;

  // --- END PRIVATE SECTION ---
}
