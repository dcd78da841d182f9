/*
 * Arbitrates Time.timeScale between callers that each register a scale under a unique id. The ids
 * and scales form two parallel lists used as a stack. The newest entry sets the scale and
 * activeGameMutex, and removing it restores the entry beneath, or 1 when none remain. Example: add
 * pause at 0 and slow at 0.5, giving 0.5; removing slow gives 0, then removing pause gives 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeScaleManager : MonoBehaviourSingleton<TimeScaleManager> {
  public string activeGameMutex { get; private set; }
  private List<string> m_gameMutexIds;
  private List<float> m_gameMutexScales;

  void Awake() {
    DontDestroyOnLoad(gameObject);
    Reset();
  }

  /// <summary>
  /// Clears the stack without touching Time.timeScale; ResetAllGameTimeScales also restores 1.
  /// </summary>
  void Reset() {
    m_gameMutexIds = new List<string>();
    m_gameMutexScales = new List<float>();
    activeGameMutex = null;
  }

  public void ResetAllGameTimeScales() {
    _debug("Resetting all game time scales!");
    Reset();
    Time.timeScale = 1;
  }

  public bool HasGameTimeScale(string id) {
    return m_gameMutexIds.Contains(id);
  }

  public bool AddGameTimeScale(string id, float scale) {
    _debug("Adding game time scale: id - " + id + ", scale - " + scale);
    // Duplicate ids are rejected and leave the current scale unchanged.
    if (m_gameMutexIds.Contains(id)) {
      _debug("Error adding game time scale " + id + ": id is already registered.");
      return false;
    }

    m_gameMutexIds.Add(id);
    m_gameMutexScales.Add(scale);
    activeGameMutex = id;
    Time.timeScale = scale;
    return true;
  }

  public bool RemoveGameTimeScale(string id) {
    _debug("Removing game time scale: id - " + id);
    if (!m_gameMutexIds.Contains(id)) {
      _debug("Error removing game time scale " + id + ": id is not registered.");
      return false;
    }

    int index = m_gameMutexIds.IndexOf(id);
    m_gameMutexIds.RemoveAt(index);
    m_gameMutexScales.RemoveAt(index);

    // Removing an entry that is not on top still re-applies the top entry's scale.
    if (m_gameMutexIds.Count > 0) {
      activeGameMutex = m_gameMutexIds[m_gameMutexIds.Count - 1];
      Time.timeScale = m_gameMutexScales[m_gameMutexScales.Count - 1];
    } else {
      activeGameMutex = null;
      Time.timeScale = 1;
    }
    return true;
  }

  private void _debug(string message) {
  }
}
