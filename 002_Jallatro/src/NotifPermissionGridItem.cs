/*
 * Shows a notification's name, plus a check mark when it is enabled or an empty field when it is
 * not.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotifPermissionGridItem : MonoBehaviour 
{
	public Text notifNameTextField;
	public Text notifEnabledTextField;

	public void Populate(string name, bool notifEnabled)
	{
		notifNameTextField.text = name;

		if (notifEnabled)
		{
			notifEnabledTextField.text = "✓";
		}
		else
		{
			notifEnabledTextField.text = string.Empty;
		}

	}
}
