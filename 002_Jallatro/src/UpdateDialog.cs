/*
 * Prompts for an app update and opens the stored link in the platform browser when the update
 * button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Utils;

public class UpdateDialog : BaseDialog
{
	public Text messageText;
    public Text urlText;

	private string m_updateUrl;

	public void Populate(string updateUrl)
	{
		m_updateUrl = updateUrl;
        
        if (urlText)
        {
            // The URL label is always hidden here.
            urlText.gameObject.SetActive(false);
        }
	}

	public void OnUpdateButtonClick()
	{
		if (!string.IsNullOrEmpty(m_updateUrl))
		{
			Application.OpenURL(m_updateUrl);
		}
	}
}
