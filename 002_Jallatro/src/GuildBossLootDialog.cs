/*
 * Lists the guild boss loot rewards that can still be claimed and shows when the loot query
 * expires. Awake registers the dialog on GuildBossHelper, and Close clears that reference. While
 * the dialog is registered, DisableDialog clears the rows and disables input. ReenableDialog
 * restores input and rebuilds both the status text and the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildBossLootDialog : BaseDialog
{
	public Text statusText;
	public LayoutGroup itemLayout;
	public GameObject itemPrefab;

	protected override void Awake()
	{
		base.Awake();

		GuildBossHelper.instance.activeLootDialog = this;
	}

	public override void Close()
	{
		GuildBossHelper.instance.activeLootDialog = null;

		base.Close();
	}

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

		if (refreshDialog)
		{
			Populate();
		}
	}

	public void DisableDialog()
	{
		GameObjectUtil.DestroyChildren(itemLayout.gameObject);
		DisableAllSelectableComponents();
	}

	public void ReenableDialog()
	{
		ReenableSelectableComponents();
		Populate();
	}

	public void Populate()
	{
		PopulateStatusPanel();
		PopulateScrollPanel();
	}

	private void PopulateStatusPanel()
	{
		// With unclaimed loot, the status shows the expiration value as text; otherwise it shows a
		// nothing-to-claim message.
		if (GuildBossHelper.instance.HasUnclaimedLoot())
		{
			string timeLeft = GuildBossHelper.instance.GetLootQueryExpiration().ToString();
			statusText.text = LocalizationHelper.Instance.GetText("GuildBossLootDialog_Expiration", new Dictionary<string, string>() { { "timeLeft", timeLeft } });
		}
		else
		{
			statusText.text = LocalizationHelper.Instance.GetText("GuildBossLootDialog_NothingToClaim");
		}
	}

	private void PopulateScrollPanel()
	{
		GameObjectUtil.DestroyChildren(itemLayout.gameObject);

		Dictionary<string, GuildBossLootEntry> bossLootEntries = GuildBossHelper.instance.guildBossLoot;

		if (bossLootEntries != null)
		{
			foreach (GuildBossLootEntry entry in bossLootEntries.Values)
			{
				// Entries whose claim time has run out (zero or below) get no row.
				if (entry.GetTimeLeftToClaimLoot() <= 0)
				{
					continue;
				}

				GameObject lootItemGameObject = UIUtil.AddChild(itemLayout.gameObject, itemPrefab, false);
				GuildBossLootItem lootItem = GameObjectUtil.GetComponent<GuildBossLootItem>(lootItemGameObject, false);
				
				// A row whose prefab lacks a GuildBossLootItem component is added but left
				// unpopulated.
				if (lootItem)
				{
					lootItem.Populate(entry);
				}
			}
		}
	}
}
