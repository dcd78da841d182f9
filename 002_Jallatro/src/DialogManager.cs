/*
 * Shows dialogs one at a time on a shared panel, and keeps a stack of hidden dialogs that come
 * back in last-in, first-out order. DisplayDialog loads a prefab named after the dialog type and
 * makes it the current dialog, replacing any previous one. StackDialog first pushes the current
 * dialog onto dialogStack so it survives, and UnstackDialog pops it back. While dialogs are open
 * in the home-base scene, the city's particle and skinned-mesh renderers and the main camera are
 * switched off, and they are switched back on when the stack empties. A dialog that levels the
 * user up blocks every other dialog except ErrorDialog.
 */
using System.Collections;
using System.Collections.Generic;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour
{
	public bool dontClearPanelOnLoad = false;
	public GameObject dialogPanel;
	public GameObject clickThroughPanel;
	public GameObject clickThroughLoading;

	private static DialogManager m_instance;

	private BaseDialog m_currentDialog;
	public List<BaseDialog> dialogStack = new List<BaseDialog>();

	public static DialogManager instance { get { return m_instance; } }
	public BaseDialog currentDialog { get { return m_currentDialog; } }

	/// <summary>
	/// The static instance is whichever DialogManager awoke last.
	/// </summary>
	void Awake()
	{
		m_instance = this;
	}

	void Start()
	{
		// Leftover panel children are cleared on start unless dontClearPanelOnLoad asks to keep
		// them.
		if (dialogPanel && !dontClearPanelOnLoad)
		{
			GameObjectUtil.DestroyChildren(dialogPanel);
			SetDialogPanelActive(false);
		}
	}

	protected void SetDialogPanelActive(bool value)
	{
		if (dialogPanel)
		{
			dialogPanel.SetActive(value);
		}

		if (clickThroughPanel)
		{
			clickThroughPanel.SetActive(value);
			if (value)
			{
				Image clickThroughImage = clickThroughPanel.GetComponent<Image>();
				if (clickThroughImage)
				{
					// The click-through backdrop is a translucent grey in the assault scene and
					// white elsewhere.
					Color newColor = GameHelper.GetGameManagerComponent<AssaultSceneController>() != null
					   ? new Color(0.3f, 0.3f, 0.3f, 0.3f)
					   : Color.white;
					clickThroughImage.color = newColor;
				}
			}
		}

		// A selected item's context menu is hidden while the dialog panel shows and restored when
		// it hides.
		if (HUDManager.instance && HUDManager.instance.contextMenuSelectedItem)
		{
			HUDManager.instance.SetContextMenuActive(!value);
		}
	}

	public void OnDialogClose(BaseDialog dialog)
	{
		// Only the current dialog hides the panel; closing a dialog that is already replaced or
		// stacked leaves the panel alone.
		if (m_currentDialog == dialog)
		{
			m_currentDialog = null;

			this.SetDialogPanelActive(false);
		}

		QualitySettingsUtil.DetectQualitySettings();
	}

	public void OnClickThroughPanelClick()
	{
		if (m_currentDialog)
		{
			m_currentDialog.OnCloseButtonClick();
		}
	}

	//----------------------------------------
	// DISPLAY
	//----------------------------------------

	public T DisplayDialog<T>() where T : BaseDialog
	{
		T dialog = null;

		if (this.dialogPanel != null)
		{
			// this is what we are displaying
			string displayingDialogType = typeof(T).ToString();

			// if user leveled up last dialog, block other dialogs unless we are intentionally displaying an error dialog
			if (!(m_currentDialog is UserLevelUpDialog) || displayingDialogType == typeof(ErrorDialog).ToString())
			{
				// Any current dialog is closed first; StackDialog clears m_currentDialog
				// beforehand so a stacked dialog is not closed here.
				this.CloseCurrentDialog();
				this.SetDialogPanelActive(true);

				string prefabName = "gui/dialogs/" + displayingDialogType;

				GameObject prefab = GameObjectUtil.LoadResource(prefabName);
				if (prefab != null)
				{
					GameObject child = UIUtil.AddChild(dialogPanel, prefab);
					if (child != null)
					{
						dialog = GameObjectUtil.GetComponent<T>(child);
						if (dialog)
						{
							m_currentDialog = dialog;

							// Add Frame
							if (dialog.framePrefab)
							{
								// The frame is added as a sibling in the same panel and is given
								// the dialog to wrap.
								GameObject frameChild = UIUtil.AddChild(dialogPanel, dialog.framePrefab);
								if (frameChild != null)
								{
									BaseDialogFrame frameDialog = GameObjectUtil.GetComponent<BaseDialogFrame>(frameChild);
									if (frameDialog)
									{
										frameDialog.Populate(m_currentDialog);
									}
									else
									{
										Debug.LogWarning("Dialog frame resource was loaded but does not have a component of sub-class BaseDialogFrame.");
									}
								}
							}
							dialog.Show();

							dialog.SetTitleText(dialog.GetDefaultTitleText());
							dialog.SetBackButtonActive(false);

							this.UpdateStackListeners(false);
						}
						else
						{
							Debug.LogWarning("Dialog resource was loaded but does not have a " + typeof(T).ToString() + " component.");
						}
					}
				}
				else
				{
					Debug.LogWarning("Unable to load dialog resource: " + prefabName);
				}
			}
			else
			{
				Debug.LogWarning("" + displayingDialogType + " blocked because the user leveled up.");
			}
		}
		else
		{
			Debug.LogWarning("Dialog Panel is NULL.");
		}

		QualitySettingsUtil.DetectQualitySettings();

		return dialog;
	}

	public void CloseCurrentDialog()
	{
		if (m_currentDialog)
		{
			m_currentDialog.Close();
		}
	}

	//----------------------------------------
	// STACK
	//----------------------------------------

	public T StackDialog<T>(bool hideCurrentDialog=true) where T : BaseDialog
	{
		T dialog = null;

		// if user leveled up last dialog, block other dialogs
		if (!(m_currentDialog is UserLevelUpDialog))
		{
			if (m_currentDialog != null)
			{
				// The current dialog is pushed before being cleared, which is what lets
				// UnstackDialog bring it back later.
				this.dialogStack.Add(m_currentDialog);

				if (hideCurrentDialog)
				{
					m_currentDialog.Hide();
				}

				m_currentDialog = null;
			}

			dialog = DisplayDialog<T>();
			if (dialog)
			{
				dialog.SetBackButtonActive(true);
			}
			this.UpdateStackListeners(false);
		}
		else
		{
			Debug.LogWarning("" + typeof(T) + " blocked because the user leveled up.");
		}

		return dialog;
	}

	public void UnstackDialog(bool refreshDialog=false)
	{
		// Holds the index of the top stack entry, or -1 when the stack is null or empty.
		int dialogStackSize = (this.dialogStack != null && this.dialogStack.Count > 0) ? this.dialogStack.Count-1 : -1;
		if (dialogStackSize >= 0)
		{
			BaseDialog dialog = this.dialogStack[dialogStackSize];
			m_currentDialog = dialog;
			this.dialogStack.RemoveAt(dialogStackSize);

			dialog.Show(true);
			this.SetDialogPanelActive(true);

			dialog.OnUnstack(refreshDialog);
		}
		else
		{
			// With nothing left to restore, the home-base rendering is switched back on.
			this.UpdateStackListeners(true);
		}
	}

	public void ClearDialogStack(BaseDialog exception=null)
	{
		m_currentDialog = null;

		if (this.dialogStack != null)
		{
			foreach (BaseDialog dialog in dialogStack)
			{
				if (dialog != exception)
				{
					// Already destroyed dialogs can throw MissingReferenceException here; those
					// are skipped so the rest of the stack is still cleared.
					try
					{
						if (dialog != null && dialog.dialogRoot)
						{
							Destroy(dialog.gameObject);
						}
					}
					catch (MissingReferenceException) {}
				}
			}
			dialogStack.Clear();
		}

		if (exception == null)
		{
			GameObjectUtil.DestroyChildren(dialogPanel);
		}
		else if (dialogPanel)
		{
			foreach (Transform child in dialogPanel.transform)
			{
				// IsChildOf also holds for the transform itself, so any panel child that is, or
				// contains, the excepted dialog is kept.
				if (!exception.transform.IsChildOf(child))
				{
					Destroy(child.gameObject);
				}
			}
		}
		this.UpdateStackListeners(true);
	}

	protected void UpdateStackListeners(bool stackEmpty)
	{
		// Only if you're on the home base
		bool isHomeBase = (GameHelper.GetGameManagerComponent<UserCitySceneController>() != null);
		// Outside the home-base scene, rendering is never toggled.
		if (!isHomeBase)
		{
			return;
		}

		if (stackEmpty)
		{
			SetPFXEnabledState(true);
			SetSkinnedMeshEnabledState(true);
			Jallatro.Utils.CameraUtil.GetMainCamera().enabled = true;
		}
		else
		{
			SetPFXEnabledState(false);
			SetSkinnedMeshEnabledState(false);
			Jallatro.Utils.CameraUtil.GetMainCamera().enabled = false;
		}
	}

	//--------------------------------------
	// Private Methods
	//--------------------------------------

	private void SetPFXEnabledState(bool enabled)
	{
		GameObject userCity = GameObject.FindGameObjectWithTag("user_city");
		if (userCity != null)
		{
			ParticleSystemRenderer[] psrs = userCity.GetComponentsInChildren<ParticleSystemRenderer>();
			foreach (ParticleSystemRenderer psr in psrs)
			{
				psr.enabled = enabled;
			}
		}
	}

	private void SetSkinnedMeshEnabledState(bool enabled)
	{
		GameObject userCity = GameObject.FindGameObjectWithTag("user_city");
		if (userCity != null)
		{
			SkinnedMeshRenderer[] smrs = userCity.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer smr in smrs)
			{
				smr.enabled = enabled;
			}
		}
	}

	//----------------------------------------
	// PUBLIC METHODS
	//----------------------------------------

	public void ShowClickthroughLoading(bool displayLoading)
	{
		this.clickThroughPanel.SetActive(true);
		this.clickThroughLoading.SetActive(displayLoading);
	}

	public void HideClickthroughLoading()
	{
		this.clickThroughPanel.SetActive(false);
		this.clickThroughLoading.SetActive(false);
	}

	public bool CurrentDialogContainsAnimations()
	{
		if (this.currentDialog != null && this.currentDialog.containsAnimations)
			return true;

		return false;
	}

	public IEnumerator CheckForDialogInteraction()
	{
		// Coroutine that polls every tenth of a second and ends once no dialog is current.
		while (this.currentDialog!=null)
			yield return new WaitForSeconds(0.1f);
	}
}
