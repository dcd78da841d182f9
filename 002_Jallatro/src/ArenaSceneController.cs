/*
 * Runs the arena scene. In Awake it preloads effect prefabs, sets up sound, turns off collisions
 * between some physics layers and subscribes to destroy and damage messages. In Start, once the game
 * data is in, it gives the sandbox the offline battle manifest, adds the arena config's items to the
 * user's items, sets up the user's squad as the hero and tells the scene ready (the battle's manager then
 * readies the battle); it builds one fixed wave of five units. Update then
 * spawns that wave one unit at a time through the shared spawner, starting after five seconds of
 * game time and at most once every three seconds, each at a random point near the world origin.
 * OnDestroy removes the listeners and clears the footstep container.
 */
using Jallatro.Constants;
using System.Collections.Generic;
using Jallatro.Utils;
using Jallatro.Data.Models;
using UnityEngine;
using Jallatro.Data.Transactions;
using Jallatro.Data.Config;
using Jallatro.Helpers;


public class ArenaSceneController : BaseSceneController{

    public Camera cam;
    public float dragBufferLength = 10f;
    public float panSpeed = 70f;
    public float AutoCameraTimeBuffer = 1f;

    public SwapHero hero;
    public SpawnPoint spawner;

    private GameObject m_draggingObject;
    private ArenaConfig m_config;
    public ArenaConfig config 
    {
        get
        {
            // Loaded from the arena config on first access and kept; a null result is looked up
            // again on the next access.
            if (m_config == null)
            {
                m_config = MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<ArenaConfig>("config", "arena");
            }
            return m_config;
        }
    }

    private List<GameObject> m_squadUnits;

    public List<ItemModel> GetItems()
    {
        List<ItemModel> items = new List<ItemModel>();
        // Returns an empty list rather than null when there is no config or no items, so AddItems
        // always receives a list.
        if (config != null && config.items != null)
        {
            items = ItemUtil.ConvertItems(config.items);
        }
        return items;
    }



    private int m_waveCounter = 0;
    private int m_spawnCounter = 0;
    private float m_lastSpawnTime = 0;
    List<UnitItemModel>[] m_waveModels;
    private List<GameObject> m_waveItems;

    protected override void Awake()
    {
        base.Awake();
		PrimeCache();
        
        MonoBehaviourSingleton<UltraSoundManager>.instance.Initialize();

        if(Loom.Current)
            Loom.Current.GetComponent<Loom>();

        // Pairs that pass through each other: layer 16 with itself and with 20, layer 20 with
        // itself, and layer 17 with 20.
        Physics.IgnoreLayerCollision(16, 16);
        Physics.IgnoreLayerCollision(20, 20);
        Physics.IgnoreLayerCollision(17, 20);
        Physics.IgnoreLayerCollision(16, 20);
        Messenger.AddListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", DestroyableDestroyed);
        Messenger.AddListener<GameObject, GameObject>("DAMAGE_UNIT", AttackedUnit);

    }
    public override void Start()
    {
        base.Start();

		// Force the user to have something equipped, once the game data (the items' configs) is in; the
		// user's squad, so equipped, is the hero.
        MonoBehaviourSingleton<UltraAssetManager>.instance.Init(() =>
        {
            if (!MonoBehaviourSingleton<UserManager>.instance.initialized)
            {
                MonoBehaviourSingleton<UserManager>.instance.Initialize(false);
                MonoBehaviourSingleton<UserManager>.instance.items.Clear();
            }

            // The sandbox's battle is the offline one, made ready as a battle scene is once it is set up.
            MonoBehaviourSingleton<UserManager>.instance.battleManifest = OfflineHelper.instance.GetOfflineManifest();
            MonoBehaviourSingleton<UserManager>.instance.items.AddItems(GetItems());
            MonoBehaviourSingleton<SquadManager>.instance.CreateSquadMembers();
            MonoBehaviourSingleton<UltraLoadManager>.instance.NotifySceneReady();
        });

        // Only one wave exists, and m_waveCounter is never advanced, so spawning stops once these
        // five units are out.
        int waveCount = 1;
        m_waveModels = new List<UnitItemModel>[waveCount];
        m_waveItems  = new List<GameObject>();
		List<UnitItemModel> waveOne = new List<UnitItemModel>();

        waveOne.Add(new UnitItemModel() { name = "Risen_Skeleton", level = 5 });
        waveOne.Add(new UnitItemModel() { name = "Risen_Skeleton", level = 5 });
        waveOne.Add(new UnitItemModel() { name = "Order_Crossbowminion", level = 5 });
        waveOne.Add(new UnitItemModel() { name = "Order_Crossbowminion", level = 5 });
        waveOne.Add(new UnitItemModel() { name = "Order_Arcana", level = 1, rank = 5 });
        m_waveModels[0] = waveOne;

        // A new empty object named Footsteps becomes the static GroundTrail container; OnDestroy
        // sets it back to null.
        GroundTrail.FootstepContainer = new GameObject();
        GroundTrail.FootstepContainer.name = "Footsteps";
    }

    protected void Update()
    {
        if (HUDManager.instance)
        {
            HUDManager.instance.BattleHUDPanel.SetActive(true);
        }

        // Example: a unit spawned at time 6.0 blocks the next spawn until after 9.0.
        // m_lastSpawnTime changes only on a successful spawn, so a missing spawner or hero makes
        // Update try again every frame.
        if (Time.time > 5 && Time.time - m_lastSpawnTime > 3)
        {
            if (m_waveModels != null && m_waveCounter < m_waveModels.Length)
            {
                List<UnitItemModel> waveModels = m_waveModels[m_waveCounter];
                if (waveModels != null && m_spawnCounter < waveModels.Count)
                {
                    UnitItemModel model = waveModels[m_spawnCounter];
                    SpawnUnit(model);
                }
            }
        }
    }

    protected void SpawnUnit(UnitItemModel spawnModel)
    {
        // The spawn counter advances only when the model, spawner, hero and current hero are all
        // present.
        if (spawnModel != null && spawner && hero && hero.currentHero)
        {
            float randomRadius = 20;
            // insideUnitCircle scaled by 20 gives a point within 20 units of the world origin; for
            // example, (0.5, -0.3) becomes (10, 0.1, -6).
            Vector2 pos2d = UnityEngine.Random.insideUnitCircle*randomRadius;
            Vector3 spawnPosition = new Vector3(pos2d.x, 0.1f, pos2d.y);
            // The single spawner is moved and reconfigured for every unit, so each spawn is
            // recorded and detached before the next one.
            spawner.transform.position = spawnPosition;
            spawner.unitModel = spawnModel;
            spawner.SpawnUnit();

            m_waveItems.Add(spawner.spawnedUnit);

            Invincible inv = spawner.spawnedUnit.AddComponent<Invincible>();
            inv.SetDuration(1);

            spawner.DetachSpawn();
            m_lastSpawnTime = Time.time;
            m_spawnCounter = m_spawnCounter + 1;
        }
    }

    void OnDestroy()
    {
        if (Messenger.HasListener("DESTROYABLE_DESTROYED"))
        {
            Messenger.RemoveListener<GameObject, GameObject>("DESTROYABLE_DESTROYED", DestroyableDestroyed);
        }
        if (Messenger.HasListener("DAMAGE_UNIT"))
        {
            Messenger.RemoveListener<GameObject, GameObject>("DAMAGE_UNIT", AttackedUnit);
        }
        GroundTrail.FootstepContainer = null;
    }

    public void SetDraggingObject(GameObject obj)
    {
        m_draggingObject = obj;
    }

    public GameObject GetDraggingObject()
    {
        return m_draggingObject;
    }

    public void DestroyableDestroyed(GameObject destroyedGameObject, GameObject killer)
    {

    }

    public void AttackedUnit(GameObject target, GameObject attacker)
    {
        
    }

	/// <summary>
	/// Instantiates and at once destroys each prefab, so its asset is loaded during Awake rather
	/// than on first use in play.
	/// </summary>
	private void PrimeCache()
    {
        string[] objectsToPrime = new string[] 
        {
            "Prefab/Loot/EpicChest", 
            "Prefab/Loot/RareChest",
            "Prefab/Loot/UncommonChest", 
            "Prefab/Loot/CommonChest", 
            "Units/Risen_Skeleton", 
            "Prefab/gui/WorldText",
            "Prefab/PFX/NecroProjectileExplosion",
            "Prefab/PFX/UncommonLoot",
            "Prefab/ground_explosion_mobile",
            "Prefab/PFX/GroundFire",
            "Prefab/PFX/BarbarianRagePFX",
            "Prefab/PFX/BarbarianBerserkPFX",
            "Prefab/PFX/FootprintFire",
            "Prefab/PFX/PurpleShield",
            "Prefab/IceBlock",
            "Prefab/IceBlockGroup",
            "Prefab/PFX/Impact",
            "Prefab/gui/widgets/AttachableHealthBar",
            "Prefab/PFX/KnightGritPFX",
            "Prefab/PFX/RockGuardianPulsePFX",
            "Prefab/RockGuardianTrail",
            "Prefab/gui/WorldText"
        };
        
        foreach (string objectPath in objectsToPrime)
        {
            GameObject go = (GameObject)Instantiate(MonoBehaviourSingleton<UltraAssetManager>.instance.ResourcesLoad(objectPath));
            Destroy(go);
        }
    }
}
