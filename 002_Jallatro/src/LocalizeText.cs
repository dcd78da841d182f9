/*
 * Sets a Text component's string from its localization key once, at Start, and only while the
 * application is playing; an empty key or a missing Text logs a warning tied to the GameObject
 * instead.
 */
using Jallatro.Helpers;
using UnityEngine;
using UnityEngine.UI;

/* LocalizeText CLASS DESCRIPTION
// Changes the text of a control. Typically used for text labels.
*/
//----------------------------------------------------------------------------------------------------------------
public class LocalizeText : MonoBehaviour 
{
	public Text textfield;
	public string localizationKey = string.Empty;

	//----------------------------------------------------------------------------------------------------------------
	void Start()
	{
		if (Application.isPlaying)
		{
			if (localizationKey != string.Empty && textfield != null)
			{
				textfield.text = LocalizationHelper.Instance.GetText(localizationKey);
			}
			else
			{
				Debug.LogWarning("Could not localize textfield", gameObject);
			}
		}
	}
}
