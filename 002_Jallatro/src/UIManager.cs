/*
 * Hosts the scene's UI references and exposes the most recently awoken instance through a static
 * property. At Start it attaches a click-sound listener to the child buttons under rootTransform.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Utils;

public class UIManager : MonoBehaviour
{
	public delegate void AcceptOrCancelDelegate(bool accepted);

	public Camera uiCamera;
	public RectTransform rootTransform;
	public GameObject billboardPanel;
	public GameObject ftuePanel;
	public GameObject joystickPanel;
	public GameObject toolTipPanel;

	private static UIManager m_instance;
	public static UIManager instance
	{
		get
		{
			return m_instance;
		}
	}

	private void Awake()
	{
		// Each new instance overwrites the static reference, so the last one to wake wins.
		m_instance = this;
	}
	
	private void Start()
	{
		// Wire up all button clicks to click sound automatically
		if (rootTransform)
		{
			// Listeners are added once at Start, so buttons created under the root later do not
			// get the click sound from this call.
			UIUtil.AddClickListenerToChildButtons(rootTransform.gameObject, OnButtonClickPlayClip);
		}
	}
	
	public void OnButtonClickPlayClip()
	{
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.ButtonClick);
	}
}
