/*
 * Shows one guild boss level's total battle count and a leaderboard of member progress for it.
 * Populate sets the title and status from the entry and clears the old rows. It then adds one grid
 * row per member, sorted from highest to lowest progress. Each row gets its member's value, the
 * top value and that member's battle count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildBossProgressDialog : BaseDialog
{
	public Text statusText;
	public GridLayoutGroup itemLayout;
	public GameObject itemPrefab;

	public void Populate(GuildBossLevelEntry entry)
	{
		SetTitleText(entry.GetLocalizedLevelName());
		statusText.text = LocalizationHelper.Instance.GetText("GuildBossProgressDialog_TotalBattles", new Dictionary<string, string>() { {"battleCount", entry.GetBattleCount().ToString()}});

		GameObjectUtil.DestroyChildren(itemLayout.gameObject);
		
		Dictionary<string, float> memberProgress = entry.memberProgress;

		if (memberProgress != null)
		{
			float highestMemberProgress = 0;
			bool highestMemberProgressSet = false;
			
			// Sort memberDamage dictionary by highest to lowest damage value
			IEnumerable<KeyValuePair<string, float>> memberProgressBy =
				from key in memberProgress orderby key.Value descending select key;
			
			foreach (KeyValuePair<string, float> userProgress in memberProgressBy)
			{
				// Damage values - highest to lowest
				if (highestMemberProgressSet == false)
				{
					// The first value in descending order is the maximum, so every row is given
					// the same top value.
					highestMemberProgress = userProgress.Value;
					highestMemberProgressSet = true;
				}

				GameObject squadMemberDamageGridItemGameObject = UIUtil.AddChild(itemLayout.gameObject, itemPrefab, false);
				GuildBossProgressGridItem damageGridItem = GameObjectUtil.GetComponent<GuildBossProgressGridItem>(squadMemberDamageGridItemGameObject, false);
				damageGridItem.Populate(userProgress.Key, userProgress.Value, highestMemberProgress, entry.GetBattleCountByUser(userProgress.Key));
			}	
		}
	}

	public override string GetDefaultTitleText()
	{
		// The title is set by Populate through SetTitleText, so the default is empty.
		return string.Empty;
	}
}
