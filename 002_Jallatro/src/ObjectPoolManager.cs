/*
 * Pools GameObjects under string keys, either an asset path or a prefab's name, so they are reused
 * instead of instantiated again. Get takes the first inactive pooled object for the key, or
 * instantiates and registers a new one. It then runs the pooling callbacks in two phases:
 * PoolAwake at once, then RequestObjectPoolInit and PoolStart at the end of the frame. Release
 * deactivates an object and parents it back under the manager, after an optional delay, which
 * returns it to the pool. PreWarm and CameraPreLoad fill the pool ahead of time and render assets
 * once through an AssetGPULoader child.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro.Data.Models;
using Jallatro.Utils;

public class ObjectPoolManager : MonoBehaviourSingleton<ObjectPoolManager>
{

  [System.Serializable]
  public class ObjectPoolItem
  {
    public GameObject gameObject;
    public string key;

    /// <summary>
    /// Whether an item is free or in use is decided by activeInHierarchy. A destroyed object reads
    /// as inactive, and assigning to it does nothing.
    /// </summary>
    public bool active
    {
      get
      {
        if (this.gameObject != null)
          return this.gameObject.activeInHierarchy;

        return false;
      }

      set
      {
        if (this.gameObject != null)
          this.gameObject.SetActive(value);
      }
    }
  }

  /// <summary>
  /// Counts Get calls served from the pool rather than by instantiating.
  /// </summary>
  private int m_cacheHits = 0;
  private Dictionary<string, List<ObjectPoolItem>> m_pool = new Dictionary<string, List<ObjectPoolItem>>();
  private AssetGPULoader m_assetGPULoader;
  /// <summary>
  /// Object names already rendered by CameraPreLoad(GameObject), so each name is pre-loaded only
  /// once.
  /// </summary>
  private List<string> m_cameraPreLoadCache = new List<string>();
  /// <summary>
  /// Item model names already pre-loaded by CameraPreLoad(ItemModel).
  /// </summary>
  private List<string> m_cameraItemModelCache = new List<string>();

  public int cacheHits { get { return m_cacheHits; } }

  void Awake()
  {
    DontDestroyOnLoad(gameObject);

    GameObject gpuLoaderObj = new GameObject();
    gpuLoaderObj.name = "ObjectPoolPreRenderer";
    gpuLoaderObj.transform.parent = transform;
    m_assetGPULoader = gpuLoaderObj.AddComponent<AssetGPULoader>();
    transform.position = Vector3.zero;  // the AssetGPULoader depends on the ObjectPoolManager being at 0,0,0 world position
  }

  /// <summary>
  /// Returns every in-use pooled object to the pool. With no delay, the release coroutine
  /// deactivates each one before Release returns.
  /// </summary>
  public void ResetAllCache()
  {
    foreach (List<ObjectPoolItem> pool in m_pool.Values)
    {
      foreach (ObjectPoolItem item in pool)
      {
        if (item.active == true)
        {
          MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(item.gameObject);
        }
      }
    }
  }

  // load the asset using the assetPath, without having to do an Load call first
  public GameObject Get(string assetPath)
  {
    // On a miss the object is instantiated through UltraAssetManager and registered under the
    // asset path; on a hit cacheHits is incremented. Both paths run the pooling callbacks.
    GameObject result = GetFromCache(assetPath);
    if (result == null)
    {
      result = UltraAssetManager.Instantiate(assetPath);
      if (result != null)
      {
        AddToCache(assetPath, result);
      }
    }
    else
    {
      ++m_cacheHits;
    }

    AwakeObject(result);

    return result;
  }

  // load from the game object resource, to pool it
  public GameObject Get(GameObject gameObjectResource)
  {

    // Keyed by the prefab's name, so distinct prefabs that share a name share one pool.
    GameObject result = GetFromCache(gameObjectResource.name);
    if (result == null)
    {
      result = Instantiate(gameObjectResource);
      if (result != null)
      {
        AddToCache(gameObjectResource.name, result);
      }
    }
    else
    {
      ++m_cacheHits;
    }

    AwakeObject(result);

    return result;
  }

  /// <summary>
  /// PoolAwake runs immediately on every IObjectPoolable2, inactive children included. The second
  /// phase is deferred to AwakeOnNextFrame.
  /// </summary>
  private void AwakeObject(GameObject result)
  {
    if (result != null)
    {
      // pre-awake before playing
      IObjectPoolable2[] resettables2 = result.GetComponentsInChildren<IObjectPoolable2>(true);
      foreach (IObjectPoolable2 resettable in resettables2)
      {
        resettable.PoolAwake();
      }
    }

    //awake pool items on the next frame so that some items are hidden/active before waking
    StartCoroutine(AwakeOnNextFrame(result));
  }

  private IEnumerator AwakeOnNextFrame(GameObject result)
  {
    // By the end of the frame the caller has had the chance to place or configure the object. The
    // null check covers an object destroyed in the meantime.
    yield return new WaitForEndOfFrame();

    if (result != null)
    {
      IObjectPoolable[] resettables = result.GetComponentsInChildren<IObjectPoolable>(true);
      foreach (IObjectPoolable resettable in resettables)
      {
        resettable.RequestObjectPoolInit();
      }

      //call play only after setting variables
      IObjectPoolable2[] resettables2 = result.GetComponentsInChildren<IObjectPoolable2>(true);
      foreach (IObjectPoolable2 resettable in resettables2)
      {
        resettable.PoolStart();
      }
    }

  }

  public GameObject Get(GameObject gameObjectResource, Vector3 position, Quaternion quaternion)
  {
    GameObject result = Get(gameObjectResource);
    result.transform.position = position;
    result.transform.rotation = quaternion;

    return result;
  }

  // Get item from key
  public GameObject GetFromCache(string key)
  {
    if (m_pool.ContainsKey(key) == false)
      return null;

    List<ObjectPoolItem> pool = m_pool[key];

    // Scans in insertion order and hands out the first inactive, undestroyed entry. Null means
    // there is no pool for the key or every entry is in use, which makes Get instantiate another.
    foreach (ObjectPoolItem item in pool)
    {
      if (item.gameObject == null) // skip if item is destroyed
        continue;

      if (item.active == false)
      {
        item.gameObject.SetActive(true);

        // Restarts particles and clears trails so a reused object does not carry over its earlier
        // effects. The TrailMetadata read here was attached by AddToCache.
        ParticleSystem[] particleSystems = item.gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
          ps.Play();
        }

        TrailRenderer[] trailRenderers = item.gameObject.GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer tr in trailRenderers)
        {
          var metadata = tr.GetComponent<TrailMetadata>();
          metadata.ResetTrail();
        }


        return item.gameObject;
      }
    }

    return null;
  }

  private void AddToCache(string key, GameObject item)
  {
    if (item == null)
    {
      throw new UnityException("A null item is added to the cache: " + key);
    }

    // Attaches TrailMetadata to each trail's object at registration, which GetFromCache later
    // needs to reset trails.
    TrailRenderer[] trailRenderers = item.GetComponentsInChildren<TrailRenderer>();
    foreach (TrailRenderer tr in trailRenderers)
    {
      tr.gameObject.GetOrCreateComponent<TrailMetadata>();
    }

    ObjectPoolItem poolItem = new ObjectPoolItem();
    poolItem.gameObject = item;
    poolItem.key = key;

    List<ObjectPoolItem> pool = null;

    if (m_pool.ContainsKey(key) == false)
    {
      pool = new List<ObjectPoolItem>();
      m_pool[key] = pool;
    }
    else
    {
      pool = m_pool[key];
    }

    pool.Add(poolItem);
    // Pooled objects survive scene loads; OnLevelWasLoaded deactivates them instead of letting
    // them be destroyed.
    DontDestroyOnLoad(item);
  }

  public Dictionary<string, List<ObjectPoolItem>> objectPool
  {
    get
    {
      return m_pool;
    }
  }

  public void Release(GameObject go, float time = 0)
  {
    StartCoroutine(ReleaseDelay(go, time));
  }

  /// <summary>
  /// With time above zero, the object stays active for that many scaled seconds before it returns
  /// to the pool.
  /// </summary>
  private IEnumerator ReleaseDelay(GameObject go, float time)
  {
    if (!go)
    {
      throw new UnityException("ObjectPool: gameObject is already null.");
    }

    if (time > 0)
    {
      yield return new WaitForSeconds(time);
    }

    Deactivate(go);
  }

  //put this object into our pool
  private void Deactivate(GameObject go)
  {
    if (go != null)
    {
      go.SetActive(false);
      // Reparents under the manager while keeping the world position, so a released object no
      // longer follows its previous parent.
      go.transform.SetParent(transform, true);
    }
  }

  /// <summary>
  /// Takes amount objects at once before releasing any, so once the free ones are used up each Get
  /// instantiates a new one. The key ends with at least amount pooled objects; for example, amount
  /// 3 on an empty pool creates 3 instances.
  /// </summary>
  public void PreWarm(string assetPath, int amount = 1)
  {
    GameObject[] pool = new GameObject[amount];
    for (int i = 0; i < amount; ++i)
    {
      GameObject result = Get(assetPath);
      if (result != null)
      {
        WarmUp(result);
      }

      pool[i] = result;
    }

    for (int i = 0; i < amount; ++i)
    {
      GameObject item = pool[i];
      if (item != null)
      {
        MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(item);
      }
    }
  }

  public void PreWarm(GameObject prefabGameObject, int amount = 1)
  {
    GameObject[] pool = new GameObject[amount];
    for (int i = 0; i < amount; ++i)
    {

      GameObject result = Get(prefabGameObject);
      if (result != null)
      {
        WarmUp(result);
      }

      pool[i] = result;
    }

    for (int i = 0; i < amount; ++i)
    {
      GameObject item = pool[i];
      if (item != null)
      {
        MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(item);
      }
    }
  }

  #region WarmUp and GPU Load Helpers

  private void WarmUp(GameObject go)
  {
    CameraPreLoad(go);
  }

  // pre-load the asset on GPU by rendering it briefly, but the asset is never setActive
  public GameObject CameraPreLoad(string prefabPath)
  {

    // This instance is not registered in the pool and is returned to the caller as it is.
    GameObject result = UltraAssetManager.Instantiate(prefabPath);
    CameraPreLoad(result);
    return result;
  }

  // pre-load the asset on GPU by rendering it briefly, but the asset is never setActive
  public void CameraPreLoad(GameObject go)
  {
    if (m_cameraPreLoadCache.Contains(go.name) == false)
    {
      m_assetGPULoader.PreLoadObject(go);
      m_cameraPreLoadCache.Add(go.name);
    }
  }

  public void CameraPreLoad(ItemModel model)
  {
    if (m_cameraItemModelCache.Contains(model.name) == false)
    {
      // Builds a temporary instance only to render it, then destroys it. Later calls with the same
      // model name are skipped.
      GameObject asset = ItemUtil.InstantiateItem(model, false, null);
      m_assetGPULoader.PreLoadObject(asset);
      m_cameraItemModelCache.Add(model.name);
      GameObject.Destroy(asset);
    }
  }

  #endregion WarmUp and GPU Load Helpers

  #region MonoBehaviour Actions

  private void DeactivateAllObjects()
  {
    foreach (string key in objectPool.Keys)
    {
      foreach (ObjectPoolItem item in objectPool[key])
      {
        Deactivate(item.gameObject);
      }
    }
  }

  void OnApplicationQuit()
  {
    // Stops any delayed releases still waiting.
    base.StopAllCoroutines();
  }

  void OnLevelWasLoaded(int level)
  {
    // Every scene load puts all pooled objects back into the free state, including ones the scene
    // was still using.
    DeactivateAllObjects();
  }

  #endregion MonoBehaviour Actions

}
