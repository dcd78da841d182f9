/*
 * The HUD button of an unclaimed gift in the activity feed: it shows the gift's HUD icon, and a
 * tap opens the gift dialog, which claims the gift's rewards, and takes the button away.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;

public class GiftButton : MonoBehaviour
{
	public Image iconImage;

	private GiftConfig m_gift;
	private ActivityFeedItemModel m_item;

	public void Populate(GiftConfig gift, ActivityFeedItemModel item)
	{
		m_gift = gift;
		m_item = item;

		if (iconImage != null && !string.IsNullOrEmpty(gift.HUDIcon))
		{
			iconImage.sprite = SpriteHelper.instance.LoadSprite(gift.HUDIcon);
		}
	}

	public void OnClick()
	{
		if (m_item != null && m_item.HasUnclaimedGift())
		{
			GuildPurchaseGiftDialog dialog = DialogManager.instance.StackDialog<GuildPurchaseGiftDialog>();
			if (dialog != null)
			{
				dialog.Populate(m_gift, m_item);
			}
		}

		Destroy(gameObject);
	}
}
