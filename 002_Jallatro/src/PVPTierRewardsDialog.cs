using System.Collections.Generic;
using Jallatro;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class <c>PVPTierRewardsDialog</c> is a UI Dialog class that display all the tiers and it's respective rewards.
/// </summary>
public class PVPTierRewardsDialog : BaseDialog
{
	// Add a reference to a GridLayoutGroup component.
	public GridLayoutGroup gridLayout;

	// Reference to the prefab of the grid item (used for cloning).
	public GameObject gridItemPrefab;

	/// <summary>
	/// Called when the dialog starts. Initialize the dialog and populate with rewards.
	/// </summary>
	protected override void Start ()
	{
		// Call the base class Start method.
		base.Start ();

		// Populate the dialog with rewards.
		Populate();
	}

	public void Populate()
	{
		// Check if the gridLayout component is available.
		if (gridLayout != null)
		{
			GameObjectUtil.DestroyChildren (gridLayout.gameObject);

			// Check if the gridItemPrefab is available.
			if (gridItemPrefab != null)
			{
				// Get all the PVP tier configurations
				List<PVPTierConfig> tierConfigs = PVPHelper.instance.GetTierConfigs();

				if (tierConfigs != null)
				{
					// Count the grid items that are added.
					int count = 0;
					PVPTierConfig previousTierConfig = null;
					// Clone the grid item for each reward and populate it with the reward data.
					foreach (PVPTierConfig tierConfig in tierConfigs)
					{
						// Clone the grid item for each reward.
						GameObject child = UIUtil.AddChild(gridLayout.gameObject, gridItemPrefab);
						PVPTierRewardsGridItem panel = GameObjectUtil.GetComponent<PVPTierRewardsGridItem> (child, false);

						// Populate the tier rewards data to the cloned grid item.
						if (panel != null)
						{
							panel.Populate (tierConfig, previousTierConfig, false);
						}

						// Update the previous tier config reference.
						previousTierConfig = tierConfig;
						count++;
					}

					UIUtil.FitGridToContents (gridLayout, count);
				}
			}
		}
	}
}
