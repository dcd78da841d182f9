using System;
using UnityEngine;
using Jallatro.Utils;
using Jallatro.Constants;

/// <summary>
/// Handles the UI component that the FTUEFocusClickExtend state uses to focus the player's attention on a specific UI element and prompt them to click it.
/// </summary>
public class FTUEClickFocus : MonoBehaviour
{

	#region Fields

	private GameObject m_ftueClickFocus;
	private FocusAreaBehaviour m_focusCircle;
	private FocusAreaBehaviour m_focusRect;

	#endregion

	#region Properties

	/// <summary>
	/// The FTUE manager's click focus, added to the manager when it has none yet.
	/// </summary>
	public static FTUEClickFocus instance
	{
		get
		{
			FTUEManager manager = FTUEManager.instance;
			if (manager.ftueClickFocus == null)
			{
				manager.ftueClickFocus = manager.gameObject.AddComponent<FTUEClickFocus>();
			}
			return manager.ftueClickFocus;
		}
	}

	public bool initialized
	{
		get { return m_ftueClickFocus != null; }
	}

	#endregion

	#region Unity general methods

	/// <summary>
	/// Populate the display object as a child of the panel
	/// </summary>
	/// <param name="panel">The parent Panel GameObject of the display</param>
	public void Populate(GameObject panel)
	{
		Initialize(panel, FTUEManager.FTUE_CLICK_FOCUS_INDEX);
	}

	/// <summary>
	/// Populate the display object as a child of the panel, at the given place among its children
	/// </summary>
	public void Initialize(GameObject panel, int siblingIndex)
	{
		m_ftueClickFocus = UltraAssetManager.Instantiate("gui/FTUEClickFocus");
		UIUtil.AttachChild(panel, m_ftueClickFocus, false);
		
		RectTransform rect = m_ftueClickFocus.GetComponent<RectTransform>();
		rect.SetSiblingIndex(siblingIndex);

		// store off the prefab sub-objects for focusing
		GameObject focusCircle = m_ftueClickFocus.transform.Find("FocusCircle").gameObject;
		m_focusCircle = focusCircle.GetComponent<FocusAreaBehaviour>();

		// store off the prefab sub-objects for focusing
		GameObject focusRect = m_ftueClickFocus.transform.Find("FocusRect").gameObject;
		m_focusRect = focusRect.GetComponent<FocusAreaBehaviour>();

		// set default state
		m_ftueClickFocus.SetActive(false);
	}
	#endregion
	#region Clean Up methods
	private	void OnDestroy()
	{
		if (m_ftueClickFocus != null)
		{
			UnityEngine.Object.Destroy(m_ftueClickFocus);
		}
		m_ftueClickFocus = null;
		m_focusCircle = null;
		m_focusRect = null;
	}
	#endregion

	#region UI Focus methods

	/// <summary>
	/// Prepares for a call to FocusCircle
	/// </summary>
	public void ResetCircle()
	{
		ShowUI();
		m_focusRect.gameObject.SetActive(false);
		m_focusCircle.gameObject.SetActive(true);
		m_focusCircle.Reset();
	}
	
	/// <summary>
	/// Create a custom FTUE circular focus on a specific UI element, location, and size.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="scale">Scale.</param>
	/// <param name="showArrow">If set to <c>true</c> show arrow.</param>
	/// <param name="arrowRotation">Arrow rotation.</param>
	public void FocusCircle(GameObject target, Vector2 offset, Vector3 scale, bool showArrow, int arrowRotation)
	{
		ShowUI();
		m_focusRect.gameObject.SetActive(false);
		m_focusCircle.gameObject.SetActive(true);
		
		m_focusCircle.Focus(target, offset, scale, showArrow, arrowRotation);
	}
	
	/// <summary>
	/// Create a custom FTUE spotlight rectangular focus on a specific UI element, location, and size.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="scale">Scale.</param>
	/// <param name="showArrow">If set to <c>true</c> show arrow.</param>
	/// <param name="arrowRotation">Arrow rotation.</param>
	public void FocusRect(GameObject target, Vector2 offset, Vector3 scale, bool showArrow, int arrowRotation)
	{
		ShowUI();
		m_focusCircle.gameObject.SetActive(false);
		m_focusRect.gameObject.SetActive(true);
		
		m_focusRect.Focus(target, offset, scale, showArrow, arrowRotation);
	}
	
	#endregion

	#region Behaviour disable/enable

	/// <summary>
	/// Show the display
	/// </summary>
	public void ShowUI()
	{
		m_ftueClickFocus.SetActive(true);
	}
	
	/// <summary>
	/// Hide the display
	/// </summary>
	public void HideUI()
	{
		m_ftueClickFocus.SetActive(false);
	}
	#endregion

}
