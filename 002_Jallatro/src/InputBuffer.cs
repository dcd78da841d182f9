/*
 * Accumulates input between calls to Clear, so readers can see key releases, mouse presses and
 * releases, touch count and touch phase from any frame since then, not just the current one. Each
 * Update first applies a pending clear, then adds this frame's input to per-key and per-button
 * counters. Readers reach the component through the static instance, which is set in Start. It is
 * null before that and points to whichever instance started last.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputBuffer : MonoBehaviour
{
  public List<KeyCode> KeysToBuffer = new List<KeyCode>() { 
    KeyCode.LeftArrow,
    KeyCode.RightArrow,
    KeyCode.UpArrow,
    KeyCode.DownArrow,
    KeyCode.Q,
    KeyCode.W,
    KeyCode.E,
    KeyCode.R,
    KeyCode.T,
    KeyCode.Y,
    KeyCode.Alpha1,
    KeyCode.Alpha2,
    KeyCode.Alpha3,
    KeyCode.Alpha4,
    KeyCode.Alpha5,
    KeyCode.RightBracket,
    KeyCode.LeftBracket,
    KeyCode.P,
    KeyCode.S
  };
    
  public List<int> MouseButtonsToBuffer = new List<int>()
  {
    0
  };
  /// <summary>
  /// The counters record key releases per key, frames held per mouse button and releases per mouse
  /// button, each since the last clear. A key or button missing from its map reads as false.
  /// </summary>
  Dictionary<KeyCode, int> m_keyUps = new Dictionary<KeyCode, int>();
  Dictionary<int, int> m_mouseButtons = new Dictionary<int, int>();
  Dictionary<int, int> m_mouseButtonsUp = new Dictionary<int, int>();
  Vector3 m_mousePosition = Vector3.zero;
  /// <summary>
  /// Canceled stands for no touch seen since the last clear.
  /// </summary>
  TouchPhase m_touchPhase = TouchPhase.Canceled;


  bool m_clearOnNextUpdate = false;
  int m_touchCount = 0;

  public Vector3 mousePosition
  {
    get
    {
      return m_mousePosition;
    }
  }

  public TouchPhase touchPhase
  {
    get
    {
      return m_touchPhase;
    }
  }

  public int touchCount
  {
    get
    {
      return m_touchCount;
    }
  }

  public bool GetMouseButton(int buttonID)
  {
    if (!m_mouseButtons.ContainsKey(buttonID))
    {
      return false;
    }

    return m_mouseButtons[buttonID] > 0;
  }

  public bool GetMouseButtonUp(int buttonID)
  {
    if (!m_mouseButtonsUp.ContainsKey(buttonID))
    {
      return false;
    }

    return m_mouseButtonsUp[buttonID] > 0;
  }

  static InputBuffer m_singleton = null;

  public static InputBuffer instance
  {
    get
    {
      return m_singleton;
    }
  }

  void Start()
  {
    m_singleton = this;
  }

  public bool GetKeyUp(KeyCode key)
  {
    if (!m_keyUps.ContainsKey(key))
    {
      return false;
    }
    return m_keyUps[key]>0;
  }

  /// <summary>
  /// Clear only sets a flag. The buffers stay readable until the next Update resets them, just
  /// before it records that frame's input.
  /// </summary>
  public void Clear()
  {
    m_clearOnNextUpdate = true;
  }
  void ClearSafe()
  {
    m_keyUps.Clear();
    m_mouseButtons.Clear();
    m_mouseButtonsUp.Clear();
    m_touchCount = 0;
    m_touchPhase = TouchPhase.Canceled;
  }

  void BufferKeys()
  {
    for (int i = 0; i < KeysToBuffer.Count; i++)
    {
      KeyCode key = KeysToBuffer[i];
      if (Input.GetKeyUp(key))
      {
        if (m_keyUps.ContainsKey(key))
        {
          m_keyUps[key] += 1;
        }
        else {
          m_keyUps[key] = 1;
        }
      }
    }

    
  }

  void BufferMouseButtons()
  {
    for (int i=0; i<MouseButtonsToBuffer.Count; i++)
    {
      int buttonID = MouseButtonsToBuffer[i];
      if (Input.GetMouseButton(buttonID))
      {
        if (m_mouseButtons.ContainsKey(buttonID))
        {
          // Counts frames, not presses: holding button 0 for three frames leaves 3.
          m_mouseButtons[buttonID] += 1;
        }
        else
        {
          m_mouseButtons[buttonID] = 1;
        }
      }
    }
  }

  void BufferMouseButtonsUp()
  {
    for (int i = 0; i < MouseButtonsToBuffer.Count; i++)
    {
      int buttonID = MouseButtonsToBuffer[i];
      if (Input.GetMouseButtonUp(buttonID))
      {
        if (m_mouseButtonsUp.ContainsKey(buttonID))
        {
          m_mouseButtonsUp[buttonID] += 1;
        }
        else
        {
          m_mouseButtonsUp[buttonID] = 1;
        }
      }
    }
  }

  // Update is called once per frame
  void Update()
  {
    if (m_clearOnNextUpdate)
    {
      ClearSafe();
      m_clearOnNextUpdate = false;
    }

    BufferKeys();
    BufferMouseButtons();
    BufferMouseButtonsUp();
    m_mousePosition = Input.mousePosition;
    // Keeps the largest touch count seen since the last clear; frames with 1, then 2, then 0
    // touches leave 2.
    m_touchCount = Mathf.Max(m_touchCount, Input.touchCount);
    // The phase is recorded only when exactly one finger is down; multi-touch frames keep the
    // previous value.
    if (Input.touchCount == 1)
    {
      m_touchPhase = Input.touches[0].phase;
    }
  }
}
