/*
 * Base class for HUD buttons with two optional keyboard shortcuts. Setting a hotkey stores it and
 * shows its name on the matching label, and subclasses override the two virtual handlers to react
 * when a key is released.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HotKeyButtonBehaviour : MonoBehaviour
{
  public Text	hotKeyOneLabel = null;
  public Text	hotKeyTwoLabel = null;

  private KeyCode m_hotKeyOne;
  private KeyCode m_hotKeyTwo;

  public KeyCode hotKeyOne
  {
    set
    {
      m_hotKeyOne = value;
      DisplayHotKey(hotKeyOneLabel, m_hotKeyOne.ToString());
    }
  }
  public KeyCode hotKeyTwo
  {
    set
    {
      m_hotKeyTwo = value;
      DisplayHotKey(hotKeyTwoLabel, m_hotKeyTwo.ToString());
    }
  }

  void Awake()
  {
    // The labels are cleared at Awake, so they stay blank until a key is assigned.
    DisplayHotKey(hotKeyOneLabel, string.Empty);
    DisplayHotKey(hotKeyTwoLabel, string.Empty);
  }

  virtual protected void Update()
  {
    try
    {
      // GetKeyUp is true on the frame the key is released. KeyCode.None, the default, leaves that
      // slot inactive.
      if (m_hotKeyOne != KeyCode.None && Input.GetKeyUp(m_hotKeyOne))
        OnHotKeyOnePressed();

      if (m_hotKeyTwo != KeyCode.None && Input.GetKeyUp(m_hotKeyTwo))
        OnHotKeyTwoPressed();
    }
    catch (Exception exception)
    {
      // If the first handler throws, the second key is not checked in that frame. The exception is
      // only logged, so Update runs again next frame.
      Debug.LogWarning(gameObject.name + ".Update exception " + exception);
    }
  }

  virtual public void OnHotKeyOnePressed()
  {
  }

  virtual public void OnHotKeyTwoPressed()
  {
  }

  void DisplayHotKey(Text hotKeyText, string displayText)
  {
    if (hotKeyText == null || displayText == null)
      return;

    // KeyCode.Alpha1 is displayed as "1", while names without "Alpha", such as "Q", are unchanged.
    hotKeyText.text = displayText.Replace("Alpha", string.Empty);
  }
}
