/*
 * Lets the player pick a UI language from a grid and, once the choice is confirmed, stores it and
 * restarts the session. Start builds one grid item per known language and labels the current one.
 * Each item click goes through OnGridItemClick, which records the pick, enables Save only for a
 * language other than the active one, and refreshes the highlight. Save asks for confirmation, and
 * only the confirm callback writes Localization.language and the "Language" player preference
 * before closing and restarting.
 */
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

/* LanguageSelectDialog CLASS DESCRIPTION
// Displays language selection 
*/
//----------------------------------------------------------------------------------------------------------------
public class LanguageSelectDialog : BaseDialog
{
	public GridLayoutGroup itemsLayout;
	public GameObject itemPrefab;
	public Text currentLanguage;
	public Button saveButton;

	/// <summary>
	/// Null until a grid item is clicked, and while null the highlight falls back to the active
	/// language. OnSaveButtonClick and OnLanguageSelectConfirm read its language, so they rely on
	/// Save becoming clickable only after a click has set it.
	/// </summary>
	private LanguageGridItem m_selectedItem;

	//----------------------------------------------------------------------------------------------------------------
	protected override void Start()
	{ 
		base.Start();
		Render();

		// For a language code X the label key is "DialogTitle_LanguageSelectDialog_X", the same
		// pattern used to name each grid item.
		currentLanguage.text = LocalizationHelper.Instance.GetText("LanguageSelectDialog_ScrollPanel_Text")+" "+LocalizationHelper.Instance.GetText("DialogTitle_LanguageSelectDialog_" + Localization.language);
	}

	//----------------------------------------------------------------------------------------------------------------
	public void Render()
	{
		if (itemsLayout && itemPrefab)
		{
			string[] languages = Localization.knownLanguages;
			foreach (string language in languages)
			{
				GameObject itemObject = UIUtil.AddChild(itemsLayout.gameObject, itemPrefab);
				LanguageGridItem item = itemObject.GetComponent<LanguageGridItem>();
				item.nameText.text = LocalizationHelper.Instance.GetText("DialogTitle_LanguageSelectDialog_" + language);
				item.language = language;
				item.clickListeners += OnGridItemClick;
			}
			// Starts disabled because nothing is picked yet, and ProcessSelections then highlights
			// the active language.
			saveButton.interactable = false;
			ProcessSelections();
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	public void OnSaveButtonClick()
	{
		string title = LocalizationHelper.Instance.GetText("LanguageSelectDialog_Alert_Title");
		string desc = LocalizationHelper.Instance.GetText("LanguageSelectDialog_Alert_Description", 
			new System.Collections.Generic.Dictionary<string, string>(){{ "current", LocalizationHelper.Instance.GetText("DialogTitle_LanguageSelectDialog_" + Localization.language) }, { "new", LocalizationHelper.Instance.GetText("DialogTitle_LanguageSelectDialog_" + m_selectedItem.language) }});
		ConfirmDialog cd = DialogHelper.DisplayConfirm(title, desc, OnLanguageSelectConfirm);
		// Rich text is turned on for the confirm text, so markup in the localized description is
		// rendered rather than shown literally.
		cd.confirmText.supportRichText = true;
	}

	//----------------------------------------------------------------------------------------------------------------
	private void OnLanguageSelectConfirm()
	{
		Localization.language = m_selectedItem.language;
		// The preference is saved right away, before the session restart below.
		PlayerPrefs.SetString("Language", m_selectedItem.language);
		PlayerPrefs.Save();
		Close();
		SessionManager.instance.RestartSession();
	}

	//----------------------------------------------------------------------------------------------------------------
	private void OnGridItemClick(LanguageGridItem gridItem)
	{
		m_selectedItem = gridItem;
		// Picking the language that is already active keeps Save disabled, since confirming it
		// would change nothing.
		if(!Localization.language.Equals(m_selectedItem.language)){
			saveButton.interactable = true;
		}else{
			saveButton.interactable = false;
		}
		ProcessSelections();
	}

	//----------------------------------------------------------------------------------------------------------------
	private void ProcessSelections()
	{
		LanguageGridItem[] gridItems = itemsLayout.GetComponentsInChildren<LanguageGridItem>();
		foreach (LanguageGridItem item in gridItems)
		{
			// An explicit pick wins; only when nothing is picked does the active language get the
			// highlight, and every other item is cleared.
			if (m_selectedItem != null && m_selectedItem == item)
			{
				item.selected.gameObject.SetActive(true);
			}
			else if (m_selectedItem == null && Localization.language.Equals(item.language))
			{
				item.selected.gameObject.SetActive(true);
			}
			else
			{
				item.selected.gameObject.SetActive(false);
			}
		}
	}
}
