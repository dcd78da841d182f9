/*
 * Lists each local notification type that can be turned off, as a row with its localized label and
 * enabled state. Clicking a row toggles that type in NotificationManager and rebuilds the whole
 * list, so every row's state is read again from the manager.
 */
using Jallatro;
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/* NotifPermissionDialog CLASS DESCRIPTION
// Displays the local notification types the user can turn on or off
*/
//----------------------------------------------------------------------------------------------------------------
public class NotifPermissionDialog : BaseDialog
{
	public VerticalLayoutGroup itemsLayout;
	public GameObject gridItemPrefab;

	//----------------------------------------------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		Render();
	}

	//----------------------------------------------------------------------------------------------------------------
	public void Render()
	{
		if (itemsLayout && gridItemPrefab)
		{
			// Old rows are destroyed before the rebuild, together with their click listeners.
			GameObjectUtil.DestroyChildren(itemsLayout.gameObject);
			foreach (LocalNotifType type in System.Enum.GetValues(typeof(LocalNotifType)))
			{
				// Types the manager marks as not disableable get no row.
				if(!NotificationManager.instance.CanLocalNotificationTypeBeDisabled(type))
				{
					continue;
				}

				GameObject itemObject = UIUtil.AddChild(itemsLayout.gameObject, gridItemPrefab);
				NotifPermissionGridItem item = itemObject.GetComponent<NotifPermissionGridItem>();
				bool enabled = NotificationManager.instance.IsLocalNotificationTypeEnabled(type);
				if (item != null)
				{
					item.Populate(LocalizationHelper.Instance.GetText("LocalNotif_PermissionLabel_"+type.ToString()), enabled);
					Button itemButton = itemObject.GetComponent<Button>();
					// Each listener captures its own type, since a C# foreach variable is fresh in
					// each iteration. The Button is looked up on the row's root object.
					itemButton.onClick.AddListener(() => {
						NotificationManager.instance.ToggleLocalNotificationTypeEnabled(type);
						Render();
						});
				}
			}
		}
	}
}
