/*
 * Runs a multi-wave arena battle between attacker and defender units placed in named child slots.
 * Start fixes the camera, seeds the win/loss/tie tallies, loads attacker waves from helpers and
 * defender waves from the battle manifest, then runs StartWave. StartWave spawns both sides for
 * the current wave index, shows a wave stamp, and on the stamp's completion sets unit layers and
 * schedules aggro. UpdateProgress, called per destroyed object, counts surviving units by layer
 * and, when a side is empty, tallies the result. It then either chains result and score stamps
 * into FinishedWave, which clears the scene and advances the wave, or ends the battle with a
 * victory or defeat sequence once CheckBattleFinished holds.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class Arena : MonoBehaviour
{
    private enum WaveResult
    {
        Win,
        Loss,
        Tie
    }

    /// <summary>
    /// Per-side tallies of wave outcomes; all three keys are seeded to zero in Start, so the
    /// increments in UpdateProgress and the getters never hit a missing key.
    /// </summary>
    private Dictionary<WaveResult, int> m_attackerResults = new Dictionary<WaveResult, int>();
    private Dictionary<WaveResult, int> m_defenderResults = new Dictionary<WaveResult, int>();

    /// <summary>
    /// Zero-based index into both wave lists; only FinishedWave advances it, after the old units
    /// are removed.
    /// </summary>
    private int m_currentWave;
    /// <summary>
    /// Unit spawned from attacker slot 0, swapped in as the current hero once both sides are
    /// spawned.
    /// </summary>
    private GameObject m_attackerLeader = null;

    private ItemModelList m_attackerItems;
    /// <summary>
    /// Outer list is waves, inner list is units in slot order; entry 0 of each wave is treated as
    /// the leader.
    /// </summary>
    private List<List<UnitItemModel>> m_attackerWaves;
    private ItemModelList m_defenderItems;
    private List<List<UnitItemModel>> m_defenderWaves;

    private List<GameObject> m_defenders = new List<GameObject>();
    private List<GameObject> m_attackers = new List<GameObject>();

    /// <summary>
    /// True from the end of spawning until a side is wiped out; UpdateProgress ignores deaths while
    /// false, so each wave is tallied once.
    /// </summary>
    private bool m_waveInitialized = false;
    /// <summary>
    /// Seconds left before the hint message is hidden; each click outside the UI resets it to 2.
    /// </summary>
    private float m_timeToShowHint = 0.0f;

    public int currentWave
    {
        get
        {
            return m_currentWave;
        }
    }

    /// <summary>
    /// One-based wave number for display, e.g. m_currentWave 0 shows as 1.
    /// </summary>
    public int userDisplayedCurrentWave
    {
        get
        {
            return currentWave + 1;
        }
    }

    // Use this for initialization 
    private IEnumerator Start()
    {
        // Any SNCameraController on the main camera is removed before the camera is placed at a
        // fixed arena position and angle.
        SNCameraController snCam = CameraUtil.GetMainCamera().GetComponent<SNCameraController>();

        if (snCam != null)
            Destroy(snCam);

        CameraUtil.GetMainCamera().transform.position = new Vector3(20.0f, 31.0f, 131.0f);
        CameraUtil.GetMainCamera().transform.eulerAngles = new Vector3(49.0f, 80.0f, -3.0f);

        m_attackerResults[WaveResult.Win] = 0;
        m_attackerResults[WaveResult.Loss] = 0;
        m_attackerResults[WaveResult.Tie] = 0;
        m_defenderResults[WaveResult.Win] = 0;
        m_defenderResults[WaveResult.Loss] = 0;
        m_defenderResults[WaveResult.Tie] = 0;

        BattleManifest battleManifest = UserManager.instance.battleManifest;

        // Without a manifest, or with a non-arena one, the coroutine ends here and no wave is
        // spawned.
        if (battleManifest == null)
        {
            Debug.LogError("Battle must be present");
            yield break;
        }

        if (!battleManifest.isArenaBattle)
        {
            Debug.LogError("Must be a arena battle manifest.");
            yield break;
        }

        // Get the attackers items and waves
        m_attackerItems = ItemHelper.instance.GetItems();
        // Attacker items and waves come from the helpers, defender ones from the manifest;
        // CreateArenaUnits picks between the two pairs by layer.
        m_attackerWaves = ArenaHelper.instance.GetWaves(ArenaContext.Attacker);

        // Get the defenders waves
        m_defenderItems = battleManifest.defenderItems;
        m_defenderWaves = battleManifest.defenderWaves;
        
        // Start the current wave.
        yield return StartCoroutine(StartWave());

        // Reached only after the first wave has finished spawning.
        HUDManager.instance.ForceAutoPilot();
    }

    private void Update()
    {
        // A click outside the UI shows the hint only when it is not already showing (timer at or
        // below zero), then restarts the 2-second timer; without clicks the timer counts down, and
        // at zero the message is hidden every frame.
        if (Input.GetMouseButtonDown(0) && !UIUtil.DoesUIHaveFocus())
        {
            if (m_timeToShowHint <= 0.0f)
            {
                string hintText = LocalizationHelper.Instance.GetText("ArenaAutoHelpText");
                HUDManager.instance.ShowBattleStatusMessage("Arena", hintText);
            }

            m_timeToShowHint = 2.0f;
        }
        else if (m_timeToShowHint > 0.0f)
        {
            m_timeToShowHint -= Time.deltaTime;
        }
        else if(m_timeToShowHint <= 0.0f)
        {
            HUDManager.instance.HideBattleStatusMessage("Arena");
        }
    }

    /// <summary>
    /// Wave stamp with an empty top line; e.g. m_currentWave 1 fills waveNumber with "2".
    /// Populate's callback runs the post-stamp setup.
    /// </summary>
    private void PlayStartWaveAnimation()
    {
        GameObject battleStartStamp = UltraAssetManager.Instantiate("gui/widgets/BattleStartStamp");
        BattleStartStampWidget bssWidget = battleStartStamp.GetComponent<BattleStartStampWidget>();
        bssWidget.DisableAutoLocalize();

        Text topText = bssWidget.topText.GetComponent<Text>();
        Text bottomText = bssWidget.bottomText.GetComponent<Text>();

        topText.text = string.Empty;

        bottomText.text = LocalizationHelper.Instance.GetText("ArenaWave", new Dictionary<string, string>(){ { "waveNumber", (m_currentWave+1).ToString() } });

        bssWidget.Populate(OnStartWaveAnimationComplete);
    }

    // OnStartWaveAnimationComplete takes care of moving my miscellaneous functions that occur right after the 'Wave starting' sign disappears.
    private void OnStartWaveAnimationComplete()
    {
        foreach (GameObject defender in m_defenders)
        {
            // Change back to interactable and destructible once they're all safely in the arena.
            defender.layer = Layers.GUARDIANS;
        }
        foreach (GameObject attacker in m_attackers)
        {
            attacker.layer = Layers.HEROES;
        }

        // Invoke finds AggroUnits by its name string after one second, so renaming that method
        // breaks this call.
        Invoke("AggroUnits", 1.0f);
    }

    /// <summary>
    /// Attackers are spawned and handed to SwapHero first so m_attackerLeader is set before
    /// SwapInHero; the lists are cleared so each wave starts its own unit sets.
    /// </summary>
    private IEnumerator StartWave()
    {
        m_attackers.Clear();
        m_defenders.Clear();

        // Create the attackers.
        yield return StartCoroutine(CreateArenaUnits(Layers.HEROES));
        
        if (SwapHero.instance)
            SwapHero.instance.SetupHeroes(m_attackers);
        else
            Debug.LogError("Error creating arena attackers: SwapHero does not exist, unable to setup heroes.");
        
        HUDManager.instance.ResetHeroSwapButtons();

        // Create the defenders.
        yield return StartCoroutine(CreateArenaUnits(Layers.GUARDIANS));
        
        if (SwapHero.instance)
            SwapHero.instance.SwapInHero(m_attackerLeader);
        
        PlayStartWaveAnimation();

        // From here UpdateProgress counts deaths toward this wave.
        m_waveInitialized = true;

        HUDManager.instance.BattleHUDPanel.SetActive(true);

        // Each CreateArenaUnits call disabled locomotion; it is turned back on one second after
        // the stamp starts.
        yield return new WaitForSeconds(1f);

        Locomotion.SetEnableOnAllLocomotions(true);
    }

    /// <summary>
    /// Every defender targets SwapHero's current hero; each defender must carry a DestroyableObject
    /// and SwapHero.instance must exist, since both are dereferenced unchecked.
    /// </summary>
    private void AggroUnits()
    {
        // Aggro all of the defenders towards the current hero.
        foreach (GameObject defender in m_defenders)
        {
            DestroyableObject destroyableObject = defender.GetComponent<DestroyableObject>();

            destroyableObject.Aggro(SwapHero.instance.currentHero, false, true);
        }
    }

    /// <summary>
    /// Spawns the current wave for one side: the layer selects items, wave list and slot prefix,
    /// and unit i goes to the child "Defender_i" or "Attacker_i". A missing slot, null model or
    /// failed instantiation skips that index without shifting later units, so only slot 0's unit
    /// ever gets the leader buff.
    /// </summary>
    private IEnumerator CreateArenaUnits(int unitLayer)
    {
        ItemModelList items = null;
        List<List<UnitItemModel>> waves = null;
        string prefix = null;

        if (unitLayer == Layers.GUARDIANS)
        {
            items = m_defenderItems;
            waves = m_defenderWaves;
            prefix = "Defender";
        }
        else if(unitLayer == Layers.HEROES)
        {
            items = m_attackerItems;
            waves = m_attackerWaves;
            prefix = "Attacker";
        }
        else
        {
            Debug.LogError("Missing layer information to create arena unit");
            yield return false;
        }

        // Each side's wave list needs an entry at currentWave; indices 0 to 3 can be reached, as
        // traced at CheckBattleFinished.
        List<UnitItemModel> waveModels = waves[currentWave];

        for (int i = 0; i < waveModels.Count; i++)
        {
            string slotName = prefix + "_" + i;

            Transform slot = transform.Find(slotName);

            if (slot == null)
            {
                Debug.LogError("Missing slot: " + slotName);
                continue;
            }

            UnitItemModel unitItemModel = waveModels[i];
            
            if (unitItemModel == null)
            {
                continue;
            }
            
            unitItemModel = unitItemModel.Clone() as UnitItemModel;

            bool isLeader = i == 0;

            Vector3 spawnPosition = slot.position;

            GameObject unitGameObject = InstantiateUnit(unitItemModel, spawnPosition, Quaternion.identity);

            if (unitGameObject == null)
            {
                continue;
            }

            // This layer is what UpdateProgress uses to count each side.
            unitGameObject.layer = unitLayer;

            if (unitLayer == Layers.GUARDIANS)
            {
                m_defenders.Add(unitGameObject);

                // Defenders get -90° yaw and attackers +90°, so the two sides face opposite ways
                // along the x axis.
                unitGameObject.transform.eulerAngles = new Vector3(0.0f, -90.0f, 0.0f);

                // InstantiateUnit already attached equipment with no item lists; this second call
                // passes the manifest's defender items.
                Provision.AttachEquipment(unitGameObject, items, null);

                if (BattleManager.instance != null)
                    BattleManager.instance.AddUnitStatsModifiers(unitGameObject);
            }
            else if (unitLayer == Layers.HEROES)
            {
                m_attackers.Add(unitGameObject);

                unitGameObject.transform.eulerAngles = new Vector3(0.0f, 90.0f, 0.0f);

                if (isLeader)
                {
                    m_attackerLeader = unitGameObject;
                }
            }
            else
            {
                Debug.LogError("Layer not set.");
            }

            UnitStats stats = unitGameObject.GetComponent<UnitStats>();

            // Leader buff: move speed modifier 0.6666667, mass ×4 (e.g. 10 becomes 40), aggro
            // radius ×2, and level +2 when the model is an ExperientialItemModel; every unit also
            // gets +0.1 dodge below.
            if (isLeader)
            {
                if(stats != null)
                {
                    stats.SetMoveSpeedModifier(0.6666667f);
                    stats.BaseMass *= 4;
                    stats.BaseAggroRadius *= 2;
                }

                int bossLevelBuff = 2;

                ExperientialItemModel itemModel = stats != null ? stats.model as ExperientialItemModel : null;

                if (itemModel != null)
                    itemModel.level += bossLevelBuff;
            }

            if(stats != null)
                stats.BaseDodge += 0.1f;

            // Every spawned unit must have a DestroyableObject; its health bar is visible from the
            // start rather than after first damage.
            DestroyableObject destroyable = unitGameObject.GetComponent<DestroyableObject>();

            destroyable.showHealthBar = true;
            destroyable.hideHealthBarUntilDamaged = false;
        }

        // Runs after each side's pass, so after the attacker pass it gets the just-cleared empty
        // list and after the defender pass this wave's defenders.
        HUDManager.instance.CreateDefendersButtons(m_defenders.ToArray());

        // Units stay frozen until StartWave re-enables locomotion.
        Locomotion.SetEnableOnAllLocomotions(false);

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Returns null when instantiation fails, which the caller treats as an empty slot; otherwise
    /// places the unit and attaches equipment with no item lists.
    /// </summary>
    private GameObject InstantiateUnit(UnitItemModel squadUnitModel, Vector3 position, Quaternion rotation)
    {
        GameObject unitGameObject = ItemUtil.InstantiateItem(squadUnitModel, false);

        if (unitGameObject == null)
        {
            Debug.LogError("Arena: Error instantiating squad member: " + squadUnitModel.name + " could not be instantiated.");
            return unitGameObject;
        }

        unitGameObject.transform.position = position;
        unitGameObject.transform.rotation = rotation;

        Provision.AttachEquipment(unitGameObject, null, null);

        return unitGameObject;
    }

    /// <summary>
    /// Ignored once the component is disabled at battle end and between waves. Records the
    /// destroyed object's model id as killed, then counts live UnitStats per layer, skipping
    /// objects already marked destroyed.
    /// </summary>
    public void UpdateProgress(GameObject destroyedGameObject, GameObject killer)
    {
        if (!enabled)
            return;

        if (!m_waveInitialized)
            return;

        ItemModel model = ItemUtil.GetItemModel(destroyedGameObject);

        if (model != null)
        {
            UserManager.instance.battleManifest.unitsKilled.Add(model.objectId);
        }
        
        int attackerCount = 0;
        int defenderCount = 0;
            
		UnitStats[] unitStatsList = GameObject.FindObjectsOfType<UnitStats>();

		foreach(UnitStats unitStats in unitStatsList)
		{
			// We are using our intended destruction system, so skip this stats component if its going to get destroyed by that.
			if(DestroyableObject.IsDestroyed(unitStats.gameObject))
			{
				continue;
			}

            if (unitStats.gameObject.layer == Layers.GUARDIANS)
				defenderCount++;
			else if (unitStats.gameObject.layer == Layers.HEROES)
				attackerCount++;
		}
        
		// Both sides empty at once is a tie, e.g. 0 attackers and 0 defenders records Tie for
		// both.
		bool attackersDead = (attackerCount <= 0);
		bool defendersDead = (defenderCount <= 0);
        
        if (attackersDead || defendersDead)
        {
			Locomotion.SetEnableOnAllLocomotions(false);

			WaveResult winner;

			if(!attackersDead && defendersDead)
			{
				winner = WaveResult.Win;

				m_attackerResults[winner]++;
				m_defenderResults[WaveResult.Loss]++;
			}
			else if(attackersDead && !defendersDead)
			{
				winner = WaveResult.Loss;

				m_attackerResults[WaveResult.Loss]++;
				m_defenderResults[WaveResult.Win]++;
			}
			else
			{
				winner = WaveResult.Tie;

				m_attackerResults[winner]++;
				m_defenderResults[winner]++;
			}

			// Cleared before cleanup starts, so deaths during cleanup do not tally again.
			m_waveInitialized = false;

			// Checked after this wave's tally so the wave counts toward the end condition.
			bool battleFinished = CheckBattleFinished();
			
			if (battleFinished)
			{
				StartCoroutine(FinishedWave(true));
			}
			else
			{
                StartNextWave(winner);
			}

			// Cleanup starts in the same frame as the stamp or finish coroutine; the winning side
			// plays "Emote" and stops, and a tie plays nothing.
			BattleManager.instance.StartCleanup(false);

			if(winner == WaveResult.Win)
			{
                BattleManager.instance.PlayAnimationOnGameObjectsWithLayerAndStopMovement("Emote", Layers.HEROES);
            }
			else if(winner == WaveResult.Loss)
			{
				BattleManager.instance.PlayAnimationOnGameObjectsWithLayerAndStopMovement("Emote", Layers.GUARDIANS);
			}
        }
    }

    /// <summary>
    /// True on two attacker wins, two losses or two ties, or when the wave just played has index 3
    /// or more. Trace: results W, L, T leave 1/1/1 after index 2, so a fourth wave (index 3) is
    /// played, and it ends the battle whatever its result.
    /// </summary>
    public bool CheckBattleFinished()
    {
        if (attackerWins == 2)
        {
            return true;
        }

		if (attackerLosses == 2) 
		{
			return true;
		}

		if(m_attackerResults[WaveResult.Tie] == 2)
		{
			return true;
		}

		if(currentWave >= 3)
		{
			return true;
		}

        return false;
    }

    public int attackerWins
    {
        get
        {
            return m_attackerResults[WaveResult.Win];
        }
    }

    public int attackerLosses
    {
        get
        {
            return m_attackerResults[WaveResult.Loss];
        }
    }

    /// <summary>
    /// Victory needs exactly two wins, so a battle ending on two losses or two ties is a defeat
    /// even with one win recorded.
    /// </summary>
    private bool CheckAttackerWon()
    {
        return m_attackerResults[WaveResult.Win] == 2;
    }

	/// <summary>
	/// Result stamp: the top line shows the number of the wave just played, because m_currentWave
	/// is not yet advanced, and the bottom shows victory, defeat or tied. Completion chains to
	/// DisplayWaveInfo and then FinishedWave.
	/// </summary>
	private void StartNextWave(WaveResult state)
    {
        GameObject battleStartStamp = UltraAssetManager.Instantiate("gui/widgets/BattleStartStamp");
        BattleStartStampWidget bssWidget = battleStartStamp.GetComponent<BattleStartStampWidget>();
        bssWidget.DisableAutoLocalize();

        Text topText = bssWidget.topText.GetComponent<Text>();
        Text bottomText = bssWidget.bottomText.GetComponent<Text>();

		topText.text = LocalizationHelper.Instance.GetText("ArenaWave", new Dictionary<string, string>(){ { "waveNumber", (m_currentWave+1).ToString() } });

		if(state == WaveResult.Win)
		{
			bottomText.text = LocalizationHelper.Instance.GetText("DialogTitle_VictoryDialog");
		}
		else if(state == WaveResult.Loss)
		{
			bottomText.text = LocalizationHelper.Instance.GetText("DialogTitle_DefeatDialog");
		}
		else
		{
			bottomText.text = LocalizationHelper.Instance.GetText("Tied");
		}
		
        bssWidget.Populate(FinishedWaveAnimation);
    }

	private void FinishedWaveAnimation()
    {
        DisplayWaveInfo();
    }

    /// <summary>
    /// Score stamp, e.g. "Wins: 1/2" over "Losses: 0/2"; ties are not shown.
    /// </summary>
    private void DisplayWaveInfo()
    {
        GameObject battleStartStamp = UltraAssetManager.Instantiate("gui/widgets/BattleStartStamp");
        BattleStartStampWidget bssWidget = battleStartStamp.GetComponent<BattleStartStampWidget>();
        bssWidget.DisableAutoLocalize();

        Text topText = bssWidget.topText.GetComponent<Text>();
        Text bottomText = bssWidget.bottomText.GetComponent<Text>();

        topText.text = LocalizationHelper.Instance.GetText("Wins") + ": " + attackerWins + "/2";
        bottomText.text = LocalizationHelper.Instance.GetText("Losses") + ": " + attackerLosses + "/2";

        bssWidget.Populate(FinishedDisplayWaveInfo);
    }

    private void FinishedDisplayWaveInfo()
    {
        StartCoroutine(FinishedWave());
    }

    /// <summary>
    /// Waits 2 seconds, then polls every 0.5 s until no Doober objects remain. After that it either
    /// ends the battle (finished) or clears the arena and spawns the next wave.
    /// </summary>
    private IEnumerator FinishedWave(bool finished = false)
    {
        yield return new WaitForSeconds(2f);

        bool lootAvailableForPickUp = true;

		while(lootAvailableForPickUp)
		{
			Doober[] doobers = FindObjectsOfType<Doober>();
			
			if(doobers.Length > 0)
			{
				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				lootAvailableForPickUp = false;
			}
        }

        if (finished)
        {
			// Disabling the component makes later UpdateProgress calls return at once.
			enabled = false;
			
			if (CheckAttackerWon())
			{
				BattleManager.instance.CurrentManifest.CollectAllRewards();
				BattleManager.instance.ScheduleVictorySequence();
			}
			else
			{
				BattleManager.instance.StartDefeatSequence();
			}
        }
        else
        {
            // Cleanup the old wave
            yield return StartCoroutine(RemoveAllUnits());
            
            // Advanced only after removal, so StartWave reads the next entry of both wave lists.
            m_currentWave++;

            // Reset my swap. Details: Only my current hero is sent to the arena at any given time. Brute forced way of restoring all other heroes.
            SwapHero.instance.Reset();

            // Create the new wave
            yield return StartCoroutine(StartWave());
        }
    }

    /// <summary>
    /// Removes every DestroyableObject in the scene, not only this arena's units; each loses its
    /// LootDropper component before StartDestructionSequence and is deactivated right after.
    /// </summary>
    private IEnumerator RemoveAllUnits()
    {
        DestroyableObject[] destroyableObjects = FindObjectsOfType<DestroyableObject>();

        foreach (DestroyableObject destroyableObject in destroyableObjects)
		{
			LootDropper loot = destroyableObject.GetComponent<LootDropper>();

			if(loot != null)
			{
				Destroy(loot);
			}
           	
			destroyableObject.StartDestructionSequence();
			destroyableObject.gameObject.SetActive(false);
			
		}

		yield return new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// Destroys each list entry that still exists, sending one KILLED_UNIT notification per unit;
    /// already destroyed entries are skipped.
    /// </summary>
    private IEnumerator RemoveUnits(List<GameObject> units)
    {
        foreach (GameObject unit in units)
        {
            if (unit)
            {
                PFX.Notify(this, "KILLED_UNIT");
                Destroy(unit);
            }
        }

        yield return new WaitForEndOfFrame();
    }
}
