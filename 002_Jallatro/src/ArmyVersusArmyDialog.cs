/*
 * Runs a card-style battle between a player army and an enemy army inside a dialog. Units are
 * drawn from a shuffled deck into a hand and deployed into a fixed row of slots, and deployed
 * units attack the opposite row each round until one side has nothing left in deck, hand or slots.
 * Populate calls StartGame, which runs the CreateArmies coroutine; after that, Update starts the
 * TickRound coroutine whenever a round is due, and m_isResolvingLastRound stops a second round
 * from starting while one is running. TickRound deploys, draws, plays attacks one after another
 * through LeanTween callbacks into CompleteAttack, removes dead units and checks for a winner. Win
 * and Lose report the outcome through the battle manifest and queued server transactions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Parse;
using Newtonsoft.Json;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;


    public class ArmyVersusArmyDialog : BaseDialog
    {
        /// <summary>
        /// Seconds before the next round when the player still has free slots; ROUND_TIME also
        /// resets the idle-hint countdown.
        /// </summary>
        const float ROUND_TIME = 5f;
        /// <summary>
        /// Shorter wait that TickRound picks when every player slot is filled.
        /// </summary>
        const float ROUND_TIME_IF_FULL = 1f;
        /// <summary>
        /// Divides all tween durations and is shown as the autopilot speed label when m_speed is 2.
        /// </summary>
        const float SPEED_UP_FACTOR = 3f;
        const float HINT_TIMER = 5f;
        const float ATTACK_PAIR_TWEEN_TIME = 0.4f;

        public Text roundTimeRemainingTextfield;
        public Text playerDeckTextfield;
        public Text enemyDeckTextfield;
        public Text playerNameTextfield;
        public Text enemyNameTextfield;
        public TabButtonBehaviour autoAttackButton;

        public GameObject playerHandLayout;
        public GameObject enemyHandLayout;
        public GameObject playerDeployedHeroesLayout;
        public GameObject enemyDeployedHeroesLayout;
        public GameObject victoryContainer;
        public GameObject defeatContainer;
        public GameObject helpContainer;
        public GameObject hintContainer;

        /// <summary>
        /// Deploy slot buttons, indexed like the deployed slots; HideAllDeployButtons and
        /// OnHeroClick read the first GetDeployedSize() entries, so the list must hold at least
        /// that many.
        /// </summary>
        public List<GameObject> deployButtons;

        public GameObject armyHeroItemPrefab;

        /// <summary>
        /// Set at the end of each round to ROUND_TIME, ROUND_TIME_IF_FULL or 0 and shown rounded up
        /// in Update.
        /// </summary>
        float m_timeTillNextRound = ROUND_TIME;
        /// <summary>
        /// Counts down in Update; at zero or below the hint container appears. A hero click or a
        /// new round resets it to ROUND_TIME.
        /// </summary>
        float m_timeSinceLastHeroClick = ROUND_TIME;

        Army m_playerArmy;
        Army m_enemyArmy;
        
        int m_round;
        /// <summary>
        /// True from StartGame until CreateArmies finishes, and again while TickRound runs. Update
        /// and OnHeroClick both return early while it is set, so that rounds do not overlap.
        /// </summary>
        bool m_isResolvingLastRound;
        bool m_gameOver;
        /// <summary>
        /// Autopilot mode: 0 is manual, 1 is autopilot at normal speed, and 2 is fast autopilot
        /// (tweens three times faster, no wait between rounds). It is cycled by OnSpeedUpClick and
        /// persisted in LocalStorage.
        /// </summary>
        int m_speed;

        /// <summary>
        /// Queue of attacks for the current round. TickRound starts the first one, each
        /// CompleteAttack removes its pair and starts the next, and TickRound waits until the list
        /// is empty.
        /// </summary>
        List<AttackPair> m_attackPairings;

        string m_campaignName;
        int m_campaignLevel;
        int m_campaignStars;

        /// <summary>
        /// Hand unit the player has selected in manual mode, waiting for a slot choice in
        /// OnHeroDeployClick.
        /// </summary>
        UnitReference m_tappedUnit;

        /// <summary>
        /// One shared generator for deck shuffles, slot orderings and damage fudge, used by every
        /// instance of the dialog.
        /// </summary>
        private static System.Random randomNumber = new System.Random();

        /// <summary>
        /// Lets both armies release what they hold whenever the dialog is disabled; either army may
        /// still be null if the dialog closes before CreateArmies has run.
        /// </summary>
        void OnDisable()
        {
            if (m_enemyArmy != null) {
                m_enemyArmy.Cleanup();
            }
            if (m_playerArmy != null) {
                m_playerArmy.Cleanup();
            }
        }

        /// <summary>
        /// Hides the end-game, help and hint panels, restores the saved autopilot mode so the
        /// button shows it at once, and hides the slot buttons until a hand unit is picked.
        /// </summary>
        protected override void Awake()
        {
            if (victoryContainer) {
                victoryContainer.SetActive(false);
            }
            if (defeatContainer) {
                defeatContainer.SetActive(false);
            }
            if (helpContainer) {
                helpContainer.SetActive(false);
            }
            if (hintContainer) {
                hintContainer.SetActive(false);
            }

            m_speed = LocalStorage.Get(LocalStorageConstants.ARMY_VERSUS_ARMY_SPEED, 0);
            UpdateAutoPilotButton();

            HideAllDeployButtons();
        }

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Stores the campaign values and starts a battle against a fixed enemy name. SendResult
        /// later reads campaign data from the battle manifest, not from these fields.
        /// </summary>
        public void Populate(string campaignName, int campaignLevel, int campaignStars, List<Jallatro.Data.Models.UnitItemModel> playerUnits, List<Jallatro.Data.Models.UnitItemModel> enemyUnits)
        {
            m_campaignName = campaignName;
            m_campaignLevel = campaignLevel;
            m_campaignStars = campaignStars;
            if (m_campaignLevel < 0) {
                Debug.Log(this.m_campaignName + this.m_campaignStars + this.m_campaignLevel);
            }
            StartGame(playerUnits, "Bandit", enemyUnits);
        }

        /// <summary>
        /// Sets m_isResolvingLastRound first so that Update does not touch the armies before the
        /// CreateArmies coroutine has built them.
        /// </summary>
        void StartGame(List<Jallatro.Data.Models.UnitItemModel> playerUnits, string enemyName, List<Jallatro.Data.Models.UnitItemModel> enemyUnits)
        {
            m_isResolvingLastRound = true;

            if (playerNameTextfield && MonoBehaviourSingleton<UserManager>.instance != null && MonoBehaviourSingleton<UserManager>.instance.currentUser != null)
            {
                playerNameTextfield.text = MonoBehaviourSingleton<UserManager>.instance.currentUser.username;
            }

            if (enemyNameTextfield)
            {
                enemyNameTextfield.text = enemyName;
            }

            StartCoroutine(CreateArmies(playerUnits, enemyUnits));
        }
        
        /// <summary>
        /// Per-frame driver. After the game ends it does nothing, and while help is open it pauses
        /// both the hint countdown and rounds. The hint countdown runs even while a round is
        /// resolving, because its check comes before the m_isResolvingLastRound return.
        /// </summary>
        void Update()
        {
            if(m_gameOver) {
                return;
            }

            if (helpContainer && helpContainer.activeInHierarchy) {
                return;
            }

            m_timeSinceLastHeroClick -= Time.deltaTime;
            if (m_timeSinceLastHeroClick <= 0 && hintContainer)
            {
                hintContainer.SetActive(true);
            }

            if (m_isResolvingLastRound) {
                return;
            }
            
            // A round starts by itself when the player's slots are full or when neither side can
            // draw or deploy any more. Otherwise it starts only in autopilot; in manual mode it
            // waits for OnHeroDeployClick. Since TickRound sets m_isResolvingLastRound before its
            // first yield, the next frame returns early and only one round runs at a time.
            if (m_playerArmy.deployedCount >= ArmyVersusArmyHelper.instance.GetDeployedSize() || 
                (m_playerArmy.deck.Count == 0 && m_playerArmy.hand.Count == 0 &&
                m_enemyArmy.deck.Count == 0 && m_enemyArmy.hand.Count == 0)) {
                StartCoroutine(TickRound());
            } else if (m_speed > 0) {
                StartCoroutine(TickRound());
            }

            roundTimeRemainingTextfield.text = Mathf.CeilToInt(m_timeTillNextRound) + "s";
            bool hideRoundTimer = true;
            if (hideRoundTimer) {
                roundTimeRemainingTextfield.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true while any deployed unit's grid item is still in a LeanTween animation.
        /// TickRound polls it to wait until the moves started by RenderDeployedHeroes have
        /// finished.
        /// </summary>
        bool IsDeployingUnit(Army army) {
            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 0; i < deployedSize; i++)
            {
                if (army.deployed[i] == null) continue;
                if (LeanTween.isTweening(army.deployed[i].gridItem.gameObject)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shifts each unit one slot left when the slot to its left is empty, in a single
        /// left-to-right pass, so each unit moves at most one slot per call. For example, [empty,
        /// empty, A] becomes [empty, A, empty]. Only the data changes here; the items move on
        /// screen at the next RenderDeployedHeroes.
        /// </summary>
        void MoveDeployedLeft(Army army) {
            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 1; i < deployedSize; i++)
            {
                if (army.deployed[i] != null && army.deployed[i-1] == null) {
                    army.deployed[i-1] = army.deployed[i];
                    army.deployed[i] = null;
                }
            }
        }

        /// <summary>
        /// Picks the hand unit with the lowest summon delay; on a tie the earliest in the hand
        /// wins. Returns null for an empty hand.
        /// </summary>
        UnitReference PickHeroToDeploy(Army army)
        {
            UnitReference unitRef = null;
            int handSize = army.hand.Count;
            for (int i = 0; i < handSize; i++)
            {
                UnitReference testUnit = army.hand[i];
                if (unitRef == null || testUnit.summonDelay < unitRef.summonDelay) { 
                    unitRef = testUnit;
                }
            }
            return unitRef;
        }

        /// <summary>
        /// Builds an ordering of the slot indexes 0..size-1 by inserting each index at a position
        /// from randomNumber. With size 3 one possible result is [1, 2, 0]. The Pick methods walk
        /// this order so that ties between slots are not always settled the same way.
        /// </summary>
        List<int> GetRandomHandSequence() {
            List<int> sequence = new List<int>();
            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 0; i < deployedSize; i++)
            {
                sequence.Insert(randomNumber.Next(0, sequence.Count), i);
            }
            return sequence;
        }

        /// <summary>
        /// Returns the first slot, in random order, that is empty on this side and faces an
        /// opposing unit with a summon delay above 1, so the new unit sits opposite one that cannot
        /// attack yet. Returns -1 if there is no such slot.
        /// </summary>
        int PickBasedOnSummonDelay(UnitReference unit, Army army, Army opponentArmy) {
            List<int> sequence = GetRandomHandSequence();
            foreach( int index in sequence )
            {
                if (!(opponentArmy.deployed[index] == null) 
                    && army.deployed[index] == null 
                    && opponentArmy.deployed[index].summonDelay > 1) {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first empty slot facing an opposing unit that SchoolUtil reports this unit
        /// has bonuses against, or -1.
        /// </summary>
        int PickBasedOnSchool(UnitReference unit, Army army, Army opponentArmy) {
            List<int> sequence = GetRandomHandSequence();
            foreach( int index in sequence )
            {
                if (!(opponentArmy.deployed[index] == null)
                    && army.deployed[index] == null
                    && SchoolUtil.HasBonusesAgainst(unit.reference, opponentArmy.deployed[index].reference))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first empty slot that faces any opposing unit, so the new unit has a target
        /// in its own slot, or -1.
        /// </summary>
        int PickBasedOnNeedingTarget(UnitReference unit, Army army, Army opponentArmy) {
            List<int> sequence = GetRandomHandSequence();
            foreach( int index in sequence )
            {
                if (!(opponentArmy.deployed[index] == null) 
                    && army.deployed[index] == null) {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Fallback that returns any empty slot in random order; it gives -1 only when every slot
        /// is taken.
        /// </summary>
        int PickRandom(UnitReference unit, Army army, Army opponentArmy) {
            List<int> sequence = GetRandomHandSequence();
            foreach( int index in sequence )
            {
                if (army.deployed[index] == null)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Rolls one of three strategies with weights 3, 6 and 1 (school matchup weighted highest)
        /// and runs it. If that strategy finds nothing, PickRandom is tried, so a free slot is
        /// still used whenever one exists.
        /// </summary>
        int PickBestDeployIndexForHero(UnitReference unit, Army army, Army opponentArmy) {
            WeightedRandomSet<PickTargetDelegate> weightedType = new WeightedRandomSet<PickTargetDelegate>();
            weightedType.AddItem(this.PickBasedOnSummonDelay, 3.0f);
            weightedType.AddItem(this.PickBasedOnSchool, 6.0f);
            weightedType.AddItem(this.PickBasedOnNeedingTarget, 1.0f);
            int index = weightedType.RollItem()(unit, army, opponentArmy);
            if (index != -1) {
                return index;
            }
            return PickRandom(unit, army, opponentArmy);
        }

        delegate int PickTargetDelegate(UnitReference unit, Army army, Army opponentArmy);

        /// <summary>
        /// Deploys one unit per call for an AI-controlled side: the lowest-delay hand unit goes
        /// into the chosen slot. It does nothing when the hand is empty or no free slot is found.
        /// </summary>
        void AutoDeployHero(Army army, Army opponentArmy) {
            UnitReference unitRef = PickHeroToDeploy(army);
            if (unitRef == null) {
                return;
            }
            int deployIndex = PickBestDeployIndexForHero(unitRef, army, opponentArmy);
            if (deployIndex >= 0 && army.deployed[deployIndex] == null) {
                DeployNextHero(army, unitRef, deployIndex);
            }
        }

        /// <summary>
        /// Resolves one full round. The order matters: deploys are drawn and their tweens finished
        /// before new cards enter the hand; attack pairs are built only after deployment, so new
        /// units with zero delay fight this round; deaths are processed only after every pair has
        /// been played; and summon delays drop only after the attacks.
        /// </summary>
        IEnumerator TickRound()
        {
            m_timeSinceLastHeroClick = ROUND_TIME;
            m_isResolvingLastRound = true;

            // Hand buttons stay locked for the whole round and are unlocked near the end, before
            // the game-end check.
            ChangeHandClickability(false);

            AutoDeployHero(m_enemyArmy, m_playerArmy);
            if (m_speed > 0) {
                AutoDeployHero(m_playerArmy, m_enemyArmy);
            }
            
            RenderDeployedHeroes(m_playerArmy, playerDeployedHeroesLayout);
            RenderDeployedHeroes(m_enemyArmy, enemyDeployedHeroesLayout);

            // Waits frame by frame until no deployed item on either side is still tweening into
            // place.
            bool isAnimatingHandDraw = true;
            while (isAnimatingHandDraw) {
                isAnimatingHandDraw = false;
                if (IsDeployingUnit(m_playerArmy) || IsDeployingUnit(m_enemyArmy)) {
                    isAnimatingHandDraw = true;
                }
                if (isAnimatingHandDraw) {
                    yield return new WaitForEndOfFrame();
                }
            }

            DrawToHand(m_enemyArmy, 1);
            DrawToHand(m_playerArmy, 1);

            RenderHand(m_playerArmy, playerHandLayout);
            RenderHand(m_enemyArmy, enemyHandLayout);
            
            UpdateDeckCounts();

            m_attackPairings = CreateAttackPairings();
            bool shouldMoveLeft = m_attackPairings.Count == 0 &&  
                    HasAnyoneAlive(m_playerArmy) && HasAnyoneAlive(m_enemyArmy) && 
                    m_playerArmy.deck.Count == 0 && m_enemyArmy.deck.Count == 0;
            // move heroes left when no fighting is happening and no one can draw more on this round
            if (shouldMoveLeft) { 
                MoveDeployedLeft(m_playerArmy);
                MoveDeployedLeft(m_enemyArmy);
            }

            if (m_attackPairings.Count > 0) {
                TweenAttackPair(m_attackPairings[0]);
            }
            // CompleteAttack empties this list one pair at a time through tween callbacks; with no
            // pairs the loop ends at once.
            while (m_attackPairings.Count > 0) {
                yield return new WaitForEndOfFrame();
            }

            // Units whose health reached zero during the attacks are only removed here, so a unit
            // brought to zero earlier in the round still makes its own attack later in the same
            // round.
            KillDeadHeroes(m_enemyArmy);
            KillDeadHeroes(m_playerArmy);

            if (m_playerArmy.deployedCount == ArmyVersusArmyHelper.instance.GetDeployedSize()) {
                m_timeTillNextRound = ROUND_TIME_IF_FULL;
            } else {
                m_timeTillNextRound = ROUND_TIME;
            }

            // Fast autopilot removes the pause between rounds completely.
            if (IsFastAuto()) { 
                m_timeTillNextRound = 0;
            }

            DecrementSummonDelay(m_playerArmy);
            DecrementSummonDelay(m_enemyArmy);

            ChangeHandClickability(true);
            
            CheckForGameEnd();

            m_round++;
            m_isResolvingLastRound = false;
        }

        bool IsFastAuto() {
            return m_speed >= 2;
        }

        /// <summary>
        /// Lowers the delay of units both in the hand and in the slots, so a unit's delay keeps
        /// counting down while it waits in the hand. For example, a unit drawn with delay 2 can
        /// attack after two round ends.
        /// </summary>
        void DecrementSummonDelay(Army army) {
            int handSize = army.hand.Count;
            for (int i = 0; i < handSize; i++)
            {
                DecrementSummonDelay(army.hand[i]);
            }
            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 0; i < deployedSize; i++)
            {
                DecrementSummonDelay(army.deployed[i]);
            }
        }

        /// <summary>
        /// Also updates the number shown on the unit's grid item; delays never go below zero.
        /// </summary>
        void DecrementSummonDelay(UnitReference unitRef) {
            if (unitRef == null) {
                return;
            }
            if (unitRef.summonDelay > 0) {
                unitRef.summonDelay--;
                unitRef.gridItem.UpdateSummonDelay(unitRef.summonDelay);
            }
        }

        /// <summary>
        /// A side counts as dead only when its deck, hand and slots are all empty. m_gameOver is
        /// set before the outcome is handled, which stops Update, clicks and the close button.
        /// </summary>
        void CheckForGameEnd()
        {
            bool playerDead = !HasAnyoneAlive(m_playerArmy);
            bool enemyDead = !HasAnyoneAlive(m_enemyArmy);
            m_gameOver = playerDead || enemyDead;
            if (playerDead && enemyDead)
            {
                Draw();
            }
            else if (playerDead)
            {
                Lose();
            }
            else if (enemyDead)
            {
                Win();
            }
        }

        /// <summary>
        /// Turns on the container's parent, starts the container at zero scale and grows it to full
        /// size over 0.25 seconds.
        /// </summary>
        void ScaleInEndGameContainer(GameObject endgameContainer) {
            if (endgameContainer) {
                endgameContainer.transform.parent.gameObject.SetActive(true);
                endgameContainer.transform.localScale = Vector3.zero;
                endgameContainer.SetActive(true);
                LeanTween.scale(endgameContainer, Vector3.one, 0.25f);
            }
        }

        /// <summary>
        /// Collects the battle rewards and ends the battle in the manifest before SendResult reads
        /// that manifest.
        /// </summary>
        void Win()
        {
            ScaleInEndGameContainer(victoryContainer);
            BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
            manifest.CollectAllRewards();
            manifest.EndBattle(true, false, false);

            SendResult(true);
        }

        /// <summary>
        /// For a win, the stored stars are raised only if the manifest's stars beat the best
        /// recorded for that campaign level. It also records the win achievement and the objective
        /// triggers keyed by campaign name and level, then queues the victory transaction with the
        /// collected resources and loot as JSON strings. For a loss, it queues only the battle id.
        /// </summary>
        void SendResult(bool victory) {
            BattleManifest manifest = MonoBehaviourSingleton<UserManager>.instance.battleManifest;
            if (victory) // victory
            {
                int starsEarned = manifest.campaignStars;
                if(starsEarned > CampaignHelper.instance.GetStarsEarnedOnLevel(manifest.campaignName, manifest.campaignLevel))
                {
                    CampaignHelper.instance.SetStarsEarnedOnLevel(manifest.campaignName, manifest.campaignLevel, starsEarned);
                }
                MonoBehaviourSingleton<AchievementManager>.instance.IncrementUserAchievement("WinPVE", 1);
                ObjectiveHelper.instance.IncrementTriggerObjectives("CampaignLevelWon_" + manifest.campaignName + "_" + manifest.campaignLevel, 1);
                ObjectiveHelper.instance.IncrementTriggerObjectives("CampaignBattleWon_" + manifest.campaignName, 1);

                var data = new Dictionary<string, object>() {
                {"objectId", manifest.battleId},
                {"collectedResources", JsonConvert.SerializeObject(manifest.collectedResources)},
                {"collectedLoot", JsonConvert.SerializeObject(manifest.collectedLoots)}
            };
                MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Transaction(
                "OnCampaignLevelVictory",
                data,
                OnCampaignLevelVictoryTransactionResult) { metadataValidationType = Transaction.MetadataValidationType.AfterSuccess });
                // Collected resources are applied locally right after the transaction is queued,
                // without waiting for its result.
                manifest.ApplyCollectedResources();
            }
            else // defeat
            {
                var defeatData = new Dictionary<string, object>();
                defeatData.Add("objectId", manifest.battleId);
                MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(new Transaction(
                    "OnCampaignLevelDefeat",
                    defeatData,
                    OnCampaignLevelDefeatTransaction));
            }
        }

        /// <summary>
        /// Reads the "loots" list from the server result and converts each dictionary entry into a
        /// LootModel, skipping entries that are not dictionaries or that fail to convert.
        /// </summary>
        void OnCampaignLevelVictoryTransactionResult(TransactionResult result)
        {
            Dictionary<string, object> parseObj = result.data as Dictionary<string, object>;
            List<object> lootsList = parseObj["loots"] as List<object>;
            if (lootsList != null)
            {
                List<Jallatro.Data.Models.LootModel> loots = new List<Jallatro.Data.Models.LootModel>();
                if (lootsList.Count > 0)
                {
                    foreach(var lootObj in lootsList) {
                        if (lootObj is System.Collections.Generic.Dictionary<string, object>) {
                            Jallatro.Data.Models.LootModel loot = Jallatro.Utils.LootUtil.ConvertLoot(lootObj as Dictionary<string, object>);
                            if (loot != null) {
                                loots.Add(loot);
                            }
                        }
                    }
                    // LootHelper only receives the loot when the server list had at least one
                    // entry, but the manifest below gets the list even when it is empty.
                    Jallatro.Helpers.LootHelper.instance.ApplyLoots(loots);
                }
                MonoBehaviourSingleton<UserManager>.instance.battleManifest.ApplyLoot(loots);
            }
        }

        /// <summary>
        /// Stacks the mission-complete dialog and sets it so that closing it does not load the
        /// city.
        /// </summary>
        public void OnVictoryBadgeClick()
        {
            MissionCompleteDialog missionCompleteDialog = DialogManager.instance.StackDialog<MissionCompleteDialog>(true);
            missionCompleteDialog.loadCityOnClose = false;
        }

        void OnCampaignLevelDefeatTransaction(TransactionResult result)
        {
        }

        /// <summary>
        /// A battle where both sides run out at once is handled exactly like a defeat.
        /// </summary>
        void Draw()
        {
            Lose();
        }

        void Lose()
        {
            ScaleInEndGameContainer(defeatContainer);
            MonoBehaviourSingleton<UserManager>.instance.battleManifest.EndBattle(false, false, false);
            SendResult(false);
        }

        /// <summary>
        /// A side stays in the game while it has any unit in its deck, its hand or its slots.
        /// </summary>
        bool HasAnyoneAlive(Army army)
        {
            return army.deck.Count > 0 || army.hand.Count > 0 || army.deployedCount > 0;
        }

        /// <summary>
        /// Chooses whom the unit in attackerIndex hits: the opposing unit in the same slot first,
        /// then the one to its left, then the one to its right. For example, with slot 2 empty,
        /// slot 1 holding X and slot 3 holding Y, it returns X. ContainsKey keeps the neighbour
        /// checks from reading past the first or last slot.
        /// </summary>
        UnitReference GetDefender(Army army, int attackerIndex)
        {
            if (army.deployed[attackerIndex] != null)
            {
                return army.deployed[attackerIndex];
            }
            if (army.deployed.ContainsKey(attackerIndex - 1) && army.deployed[attackerIndex-1] != null)
            {
                return army.deployed[attackerIndex - 1];
            }
            if (army.deployed.ContainsKey(attackerIndex + 1) && army.deployed[attackerIndex + 1] != null)
            {
                return army.deployed[attackerIndex + 1];
            }
            return null;
        }

        /// <summary>
        /// Lists player attacks first and enemy attacks second, so every player strike is shown and
        /// applied before any enemy strike. Units with summon delay above zero do not attack but
        /// can still be targets, and one defender can show up in several pairs.
        /// </summary>
        List<AttackPair> CreateAttackPairings() {
            List<AttackPair> pairings = new List<AttackPair>();
            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 0; i < deployedSize; i++)
            {
                if (m_playerArmy.deployed[i] == null)
                {
                    continue;
                }
                UnitReference player = m_playerArmy.deployed[i];
                if (player.summonDelay > 0)
                {
                    continue;
                }
                UnitReference enemy = GetDefender(m_enemyArmy, i);
                if (enemy == null)
                {
                    continue;
                }
                pairings.Add(new AttackPair { isEnemy = false, attacker = player, defender = enemy });
            }
            for (int i = 0; i < deployedSize; i++)
            {
                if (m_enemyArmy.deployed[i] == null)
                {
                    continue;
                }
                UnitReference enemy = m_enemyArmy.deployed[i];
                if (enemy.summonDelay > 0)
                {
                    continue;
                }
                UnitReference player = GetDefender(m_playerArmy, i);
                if (player == null)
                {
                    continue;
                }
                pairings.Add(new AttackPair { isEnemy = true, attacker = enemy, defender = player });
            }
            return pairings;
        }

        /// <summary>
        /// Tween durations are divided by this value: 3 in fast autopilot and 1 otherwise.
        /// </summary>
        float GetSpeedFactor() {
            if (IsFastAuto()) {
                return SPEED_UP_FACTOR;
            }
            return 1f;
        }

        /// <summary>
        /// The scale branch is switched off by the local flag, so the bump-and-shake path runs. The
        /// attacker moves 80 units toward the opposing row (down for the enemy, up for the player)
        /// and back; then the defender rotates -15 and 15 degrees. The last rotation ends after 2 ×
        /// time and calls CompleteAttack with the pair. That is 0.4 seconds per pair at normal
        /// speed and about 0.13 seconds in fast autopilot.
        /// </summary>
        void TweenAttackPair(AttackPair attackPair)
        {
            bool useScaleAnimation = false;

            float time = 0.2f;
            time /= GetSpeedFactor();

            GameObject attacker = attackPair.attacker.gridItem.gameObject;
            GameObject defender = attackPair.defender.gridItem.gameObject;
            bool isEnemy = attackPair.isEnemy;

            Vector3 bigScale = Vector3.one * 1.5f;
            Vector3 smallScale = new Vector3(1, 0, 1);

            if (useScaleAnimation) {
                LeanTween.scale(attacker, bigScale, time);
                LeanTween.scale(defender, smallScale, time);

                LeanTween.scale(attacker, Vector3.one, time).setDelay(time);
                LeanTween.scale(defender, Vector3.one, time).setDelay(time).setOnComplete(CompleteAttack).setOnCompleteParam(attackPair);
            }
            else {
                float offset = 80;
                float attackerYPosition = attacker.transform.localPosition.y;
                float attackerBumpLocation;
                if (isEnemy)
                {
                    attackerBumpLocation = attackerYPosition - offset;
                }
                else
                {
                    attackerBumpLocation = attackerYPosition + offset;
                }
                LeanTween.moveLocalY(attacker, attackerBumpLocation, time)
                    .setEase(LeanTweenType.easeInCirc);

                LeanTween.moveLocalY(attacker, attackerYPosition, time).setDelay(time)
                    .setEase(LeanTweenType.easeInBounce);

                RectTransform defenderRect = defender.GetComponent<RectTransform>();
                LeanTween.rotate(defenderRect, -15f, time / 2)
                    .setEase(LeanTweenType.easeInOutBounce).setDelay(time);
                LeanTween.rotate(defenderRect, 15f, time / 2)
                    .setEase(LeanTweenType.easeInOutBounce).setDelay(time + time /2)
                    .setOnComplete(CompleteAttack).setOnCompleteParam(attackPair);
            }
        }

        /// <summary>
        /// Applies damage equal to DPS modifier × attack damage × a fudge factor. For example,
        /// modifier 1, damage 20 and fudge 1.05 give 21. The amount shown is the defender's actual
        /// health drop, so any reduction inside Attacked is reflected in the number.
        /// </summary>
        void CompleteAttack(object tweenPayload)
        {
            AttackPair attackPair = (AttackPair)tweenPayload;
            
            UnitStats attackerStats = attackPair.attacker.reference.GetComponent<UnitStats>();
            DestroyableObject defender = attackPair.defender.reference.GetComponent<DestroyableObject>();

            // Stops the defender object from destroying itself at zero health; KillDeadHeroes
            // removes dead units once the round's attacks are finished.
            defender.destroyOnDeath = false;

            int previousHealth = defender.CurrentHealth;

            float rawDamage = GetDPSModifier(attackPair.attacker.reference) * attackerStats.AttackDamage * GetFudgeFactor();
            DamageInfo damage = new DamageInfo(attackPair.attacker.reference, rawDamage);
            defender.Attacked(damage);
            int newHealth = defender.CurrentHealth;
            int damageDone = previousHealth - newHealth;
            
            Jallatro.Utils.UIUtil.CreateTextFlyUp(attackPair.defender.gridItem.gameObject, "-" + damageDone.ToString(), Color.red, false);

            attackPair.defender.gridItem.Refresh();

            // Removing this pair and starting the next one chains the round's attacks one after
            // another, and an empty list lets TickRound continue.
            m_attackPairings.Remove(attackPair);
            if (m_attackPairings.Count > 0) {
                TweenAttackPair(m_attackPairings[0]);
            }
        }

        /// <summary>
        /// Returns a multiplier in the range [1.0, 1.1), so damage varies by up to 10% upward.
        /// </summary>
        float GetFudgeFactor() {
            return (float)(randomNumber.NextDouble() * 0.1 + 1f);
        }

        float GetDPSModifier(GameObject attacker) { 
            return Jallatro.Helpers.ArmyVersusArmyHelper.instance.GetDPSModifier(attacker);       
        }

        /// <summary>
        /// Kills deployed units whose hit points are zero or below, then clears every slot whose
        /// unit object is gone. It also drops deck and hand entries that are null or have no
        /// object, walking backward so RemoveAt does not skip the next entry.
        /// </summary>
        void KillDeadHeroes(Army army)
        {
            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 0; i < deployedSize; i++)
            {
                if (army.deployed[i] != null) {
                    UnitStats unitStats = army.deployed[i].reference.GetComponent<UnitStats>();
                    if (unitStats.HitPoints <= 0)
                    {
                        Kill(army.deployed[i]);
                    }
                }
            }
            for (int i = 0; i < deployedSize; i++)
            {
                if (army.deployed[i] != null && army.deployed[i].reference == null)
                {
                    army.deployed[i] = null;
                }
            }
            for (int i = army.deck.Count - 1; i >= 0; i--)
            {
                if (army.deck[i] == null || army.deck[i].reference == null)
                {
                    army.deck.RemoveAt(i);
                }
            }
            for (int i = army.hand.Count - 1; i >= 0; i--)
            {
                if (army.hand[i] == null || army.hand[i].reference == null)
                {
                    army.hand.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Asks both armies to prune the unit, destroys its unit object and clears the reference so
        /// the second pass in KillDeadHeroes empties the slot. The grid item shrinks and spins 180
        /// degrees over 0.25 seconds (divided by the speed factor) and is destroyed when the
        /// rotation finishes.
        /// </summary>
        void Kill(UnitReference unitRef)
        {
            m_playerArmy.Prune(unitRef);
            m_enemyArmy.Prune(unitRef);

            if (unitRef.reference != null)
            {
                Destroy(unitRef.reference);
                unitRef.reference = null;
            }

            GameObject uiItem = unitRef.gridItem.gameObject;

            float deathTime = 0.25f;
            deathTime /= GetSpeedFactor();

            LeanTween.scale(uiItem, Vector3.zero, deathTime);
            LeanTween.rotate(uiItem.GetComponent<RectTransform>(), 180, deathTime).setDestroyOnComplete(true);
        }

        /// <summary>
        /// Refuses to deploy when the hand is empty or every slot is already filled; the caller
        /// checks that the chosen slot itself is empty.
        /// </summary>
        void DeployNextHero(Army army, UnitReference unit, int deployIndex)
        {
            if (army.hand.Count == 0) {
                return;
            }
            if (army.deployedCount >= ArmyVersusArmyHelper.instance.GetDeployedSize())
            {
                return;
            }
            DeployHero(army, unit, deployIndex);
        }


        /// <summary>
        /// Does not check the slot. In manual play, OnHeroClick turns on slot buttons only for
        /// empty slots, and AutoDeployHero checks the slot before calling.
        /// </summary>
        void DeployHero(Army army, UnitReference unitRef, int deployIndex)
        {
            army.hand.Remove(unitRef);
            army.deployed[deployIndex] = unitRef;
            unitRef.gridItem.ShowHitpointBar();
        }

        /// <summary>
        /// Builds both armies, fills both hands to full size, lays out the hands and deck counts,
        /// and only then clears m_isResolvingLastRound so that Update can start rounds. The frame
        /// waits split the work across frames.
        /// </summary>
        IEnumerator CreateArmies(List<Jallatro.Data.Models.UnitItemModel> playerUnits, List<Jallatro.Data.Models.UnitItemModel> enemyUnits)
        {
            m_playerArmy = CreateArmy(false, playerUnits);
            yield return new WaitForEndOfFrame();
            m_enemyArmy = CreateArmy(true, enemyUnits);
            yield return new WaitForEndOfFrame();

            DrawToHand(m_playerArmy, ArmyVersusArmyHelper.instance.GetHandSize());
            DrawToHand(m_enemyArmy, ArmyVersusArmyHelper.instance.GetHandSize());

            yield return new WaitForEndOfFrame();

            RenderHand(m_playerArmy, playerHandLayout);
            RenderHand(m_enemyArmy, enemyHandLayout);

            UpdateDeckCounts();

            m_isResolvingLastRound = false;
        }

        /// <summary>
        /// Builds a fixed list of two identical level-1, rank-1 units of a single name.
        /// </summary>
        List<Jallatro.Data.Models.UnitItemModel> CreatePlayerUnitModels()
        {
            string testUnitName = "Order_Valkyrie";

            return new List<Jallatro.Data.Models.UnitItemModel>
                {
                    new Jallatro.Data.Models.UnitItemModel { name = testUnitName, level = 1, rank = 1 },
                    new Jallatro.Data.Models.UnitItemModel { name = testUnitName, level = 1, rank = 1 }
                };
        }

        List<Jallatro.Data.Models.UnitItemModel> CreateEnemyUnitModels()
        {
            string testUnitName = "Order_ElfArcher";

            return new List<Jallatro.Data.Models.UnitItemModel>
                {
                    new Jallatro.Data.Models.UnitItemModel { name = testUnitName, level = 1, rank = 1 },
                    new Jallatro.Data.Models.UnitItemModel { name = testUnitName, level = 1, rank = 1 }
                };
        }

        /// <summary>
        /// Shows how many units remain in each deck, with the count on the first line.
        /// </summary>
        void UpdateDeckCounts()
        {
            playerDeckTextfield.text = (m_playerArmy.deck.Count + "\nHEROES");
            enemyDeckTextfield.text = (m_enemyArmy.deck.Count + "\nHEROES");
        }

        /// <summary>
        /// Closing is ignored once the battle has ended.
        /// </summary>
        public void OnClickCloseButtonWrapper() {
            if (m_gameOver) {
                return;
            }
            OnBackButtonClick();
        }

        /// <summary>
        /// Opening help pauses Update completely (rounds and hint countdown) until OnClickHideHelp
        /// hides it again.
        /// </summary>
        public void OnClickCustomHelpButton()
        {
            if (m_gameOver) {
                return;
            }
            if (helpContainer)
            {
                helpContainer.SetActive(true);
            }
        }

        public void OnClickHideHelp()
        {
            if (helpContainer)
            {
                helpContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Moves each deployed grid item under the slot layout and tweens it to the position of the
        /// layout's child with the same index, so the layout needs at least one child per slot.
        /// Enemy items that are still hidden first appear at the enemy deck counter and fly from
        /// there. Clicks are turned off on deployed items.
        /// </summary>
        void RenderDeployedHeroes(Army army, GameObject layout)
        {
            for (int i = 0; i < ArmyVersusArmyHelper.instance.GetDeployedSize(); i++)
            {
                UnitReference unitRef = army.deployed[i];
                if (unitRef == null) continue;

                if (army.isEnemy && !unitRef.gridItem.gameObject.activeInHierarchy)
                {
                    unitRef.gridItem.transform.position = enemyDeckTextfield.transform.position;
                    unitRef.gridItem.gameObject.SetActive(true);
                }

                GameObject child = layout.transform.GetChild(i).gameObject;
                unitRef.gridItem.transform.SetParent(layout.transform);
                unitRef.gridItem.DisableClicks();

                Vector3 position = child.GetComponent<RectTransform>().anchoredPosition;
                float tweenTime = 0.3f;
                tweenTime /= GetSpeedFactor();
                LeanTween.moveLocal(unitRef.gridItem.gameObject, position, tweenTime);
            }
        }

        /// <summary>
        /// Tweens each hand item to the position of the layout child at its hand index. Items that
        /// are still hidden are new draws: they start at their side's deck counter, squashed to
        /// zero width, and grow back over half the tween time while they fly into place.
        /// </summary>
        void RenderHand(Army army, GameObject layout, float tweenTime = 0.3f)
        {
            tweenTime /= GetSpeedFactor();

            for (int i = 0; i < army.hand.Count; i++)
            {
                UnitReference unitRef = army.hand[i];
                if (!unitRef.gridItem.gameObject.activeInHierarchy) {
                    if (!army.isEnemy) {
                        unitRef.gridItem.transform.position = playerDeckTextfield.transform.position;
                    }
                    else {
                        unitRef.gridItem.transform.position = enemyDeckTextfield.transform.position;
                    }
                    unitRef.gridItem.transform.localScale = new Vector3(0, 1, 1);
                    LeanTween.scale(unitRef.gridItem.gameObject, Vector3.one, tweenTime/2);
                    unitRef.gridItem.gameObject.SetActive(true);
                }
                
                GameObject child = layout.gameObject.transform.GetChild(i).gameObject;
                unitRef.gridItem.transform.SetParent(layout.gameObject.transform);
                    
                Vector3 position = child.GetComponent<RectTransform>().anchoredPosition;
                LeanTween.moveLocal(unitRef.gridItem.gameObject, position, tweenTime);
            }
        }

        /// <summary>
        /// Draws from the front of the shuffled deck until drawCount cards are drawn, the deck is
        /// empty or the hand reaches GetHandSize(). The delay is the truncation of a value below
        /// 5.1, so it ranges from 0 to 5; for example, 0.99 × 5.1 = 5.049 gives 5.
        /// </summary>
        void DrawToHand(Army army, int drawCount)
        {
            for (int i = 0; i < drawCount; i++)
            {
                if (army.deck.Count == 0) {
                    return;
                }

                if (army.hand.Count >= ArmyVersusArmyHelper.instance.GetHandSize())
                {
                    return;
                }

                UnitReference unitRef = army.deck[0];
                army.hand.Add(unitRef);
                army.deck.RemoveAt(0);

                // initialize the summon delay from a repeatable tick delay so I can monitor the affect of different randomness
                System.Random randomSummonDelay = new System.Random(unitRef.model.name.GetHashCode());
                int summonDelay = (int)(randomSummonDelay.NextDouble() * 5.1f);
                unitRef.summonDelay = summonDelay;
                unitRef.gridItem.UpdateSummonDelay(summonDelay);
            }
        }

        /// <summary>
        /// Adds at most GetDeckSize() units from the list, ignoring the rest. Each unit gets a
        /// cloned model, a hidden instantiated unit object for its stats and health, and a hidden
        /// grid item under the dialog that calls OnHeroClick. The deck is shuffled before it is
        /// returned.
        /// </summary>
        Army CreateArmy(bool isEnemy, List<Jallatro.Data.Models.UnitItemModel> units)
        {
            Army army = new Army();
            army.isEnemy = isEnemy;

            for (int i = 0; i < units.Count && i < ArmyVersusArmyHelper.instance.GetDeckSize(); i++)
            {
                UnitReference unitRef = new UnitReference();
                unitRef.model = units[i].Clone() as Jallatro.Data.Models.UnitItemModel;
                unitRef.reference = Jallatro.Utils.ItemUtil.InstantiateItem(unitRef.model, false, null);
                unitRef.reference.SetActive(false);

                GameObject gridItem = Jallatro.Utils.UIUtil.AddChild(this.gameObject, this.armyHeroItemPrefab, false);
                ArmyHeroItem armyHeroItem = GameObjectUtil.GetComponent<ArmyHeroItem>(gridItem, false);
                if (armyHeroItem != null) {
                    armyHeroItem.Populate(unitRef.model, unitRef.reference, OnHeroClick);
                }

                unitRef.gridItem = armyHeroItem;
                unitRef.gridItem.gameObject.SetActive(false);
                army.deck.Add(unitRef);
            }
            Shuffle(army.deck);
            return army;
        }

        /// <summary>
        /// Only the player's hand is affected; the enemy hand is never clickable through this
        /// dialog.
        /// </summary>
        public void ChangeHandClickability(bool interactable)
        {
            int handSize = m_playerArmy.hand.Count;
            for (int i = 0; i < handSize; i++)
            {
                UnitReference unitRef = m_playerArmy.hand[i];

                Button grayBoxButton = unitRef.gridItem.gameObject.GetComponentInChildren<Button>();
                if (grayBoxButton) {
                    grayBoxButton.interactable = interactable;
                }
            }
        }

        /// <summary>
        /// Cycles 0 → 1 → 2 → 0. When autopilot turns on, any manual selection is cleared, because
        /// hero clicks and slot deploys are ignored while autopilot is active. The new mode is
        /// saved right away.
        /// </summary>
        public void OnSpeedUpClick() {
            m_speed++;
            if (m_speed >= 3) {
                m_speed = 0;
            }

            if (m_speed != 0 && m_tappedUnit != null) {
                m_tappedUnit.gridItem.experientialGridItemInstance.isSelected = false;
                m_tappedUnit = null;
            }

            LocalStorage.Set(LocalStorageConstants.ARMY_VERSUS_ARMY_SPEED, m_speed, true);
            UpdateAutoPilotButton();
        }

        /// <summary>
        /// Expects at least one RotateObject and one Button under the tab, since the first of each
        /// is read without a count check. Autopilot shows the speed (1 or 3) in the label, spins
        /// the icon and uses the selected background; manual mode resets the icon's rotation and
        /// uses the default background.
        /// </summary>
        public void UpdateAutoPilotButton() {
            RotateObject rotate = autoAttackButton.gameObject.GetComponentsInChildren<RotateObject>(true)[0];
            Button button = autoAttackButton.gameObject.GetComponentsInChildren<Button>(true)[0];

            if (m_speed >= 1) {
                autoAttackButton.selected = true;
                int displaySpeed = 1;
                if (m_speed == 2) {
                    displaySpeed = (int)SPEED_UP_FACTOR;
                }
                autoAttackButton.TabText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("AutopilotButtonLabel_WithSpeed", new Dictionary<string, string>() { { "speed", displaySpeed.ToString() } });
                if (rotate != null) {
                    rotate.enabled = true;
                }
                if (button != null) {
                    button.image = autoAttackButton.SelectedBackground.GetComponent<Image>();
                }
            }
            else {
                autoAttackButton.selected = false;
                autoAttackButton.TabText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("AutopilotButtonLabel", null);
                if (rotate != null) {
                    rotate.enabled = false;
                    rotate.gameObject.transform.eulerAngles = Vector3.zero;
                }
                if (button != null) {
                    button.image = autoAttackButton.DefaultBackground.GetComponent<Image>();
                }
            }
        }

        /// <summary>
        /// Deploys the selected hand unit into the slot chosen through its button and starts the
        /// round at once. This is how a manual round starts while free slots remain.
        /// </summary>
        public void OnHeroDeployClick(int deployIndex) {
            if (m_tappedUnit == null) return;
            if (m_speed > 0) { return; } // disable hero deploy in autopilot

            m_tappedUnit.gridItem.experientialGridItemInstance.isSelected = false;

            DeployHero(m_playerArmy, m_tappedUnit, deployIndex);
            
            m_tappedUnit = null;

            StartCoroutine(TickRound());

            HideAllDeployButtons();
        }

        /// <summary>
        /// Hides the first GetDeployedSize() slot buttons.
        /// </summary>
        void HideAllDeployButtons() {
            for (int i = 0; i < ArmyVersusArmyHelper.instance.GetDeployedSize(); i++)
            {
                GameObject button = deployButtons[i];
                button.SetActive(false);
            }
        }

        /// <summary>
        /// Selects a hand unit for manual deployment. Clicks are ignored after the game ends,
        /// during a round and in autopilot, and they do nothing beyond resetting the hint when
        /// every slot is full. The previous selection is cleared, the clicked hand unit is marked
        /// selected, and a slot button is shown for each empty slot only.
        /// </summary>
        public void OnHeroClick(ExperientialItemGridItem heroGridItem) {

            if (m_gameOver) { return; }
            if (m_isResolvingLastRound) { return; }
            if (m_speed > 0) { return; } // hero clicks do nothing while in autopilot

            m_timeSinceLastHeroClick = ROUND_TIME;
            if (hintContainer) { hintContainer.SetActive(false); };

            if (m_playerArmy.deployedCount >= ArmyVersusArmyHelper.instance.GetDeployedSize()) {
                return;
            }

            if (m_tappedUnit != null) {
                m_tappedUnit.gridItem.experientialGridItemInstance.isSelected = false;
            }

            int handSize = m_playerArmy.hand.Count;
            for (int i = 0; i < handSize; i++)
            {
                UnitReference unitRef = m_playerArmy.hand[i];

                if (unitRef.gridItem.experientialGridItemInstance == heroGridItem)
                {
                    m_tappedUnit = unitRef;
                    m_tappedUnit.gridItem.experientialGridItemInstance.isSelected = true;
                    break;
                }
            }

            int deployedSize = ArmyVersusArmyHelper.instance.GetDeployedSize();
            for (int i = 0; i < deployedSize; i++)
            {
                GameObject button = deployButtons[i];
                button.SetActive(m_playerArmy.deployed[i] == null);
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle in place: from the end backward, each position swaps with a random
        /// position at or before it. Lists with fewer than two items stay as they are.
        /// </summary>
        public static void Shuffle<T>(List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = randomNumber.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
