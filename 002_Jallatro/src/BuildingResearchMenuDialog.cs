/*
 * Shows a building's icon, localized name and level, and fills a layout with one menu item for
 * each active research bonus config the research helper returns for that building name. Populate
 * keeps the model so OnUnstack can rebuild the same view later.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Utils;
using Jallatro.Helpers;
using Jallatro.Data.Models;

public class BuildingResearchMenuDialog : BaseDialog
{
	public Image buildingIconImage;
	public Text buildingNameText;
	public Text buildingLevelText;

	public LayoutGroup itemLayout;
	public GameObject itemPrefab;

	public BuildingItemModel buildingModel { get; private set; }

	public override void OnUnstack(bool refreshDialog = false)
	{
		base.OnUnstack(refreshDialog);

		if (refreshDialog)
		{
			// Rebuilds from the stored model, so the level and items reflect any state that
			// changed while another dialog covered this one.
			Populate(buildingModel);
		}
	}

	public void Populate(BuildingItemModel buildingModel)
	{
		this.buildingModel = buildingModel;

		if (buildingIconImage != null)
		{
			buildingIconImage.sprite = SpriteHelper.instance.GetItemIcon(buildingModel);
		}

		if (buildingNameText != null)
		{
			buildingNameText.text = LocalizationHelper.Instance.GetItemName(buildingModel.name);
		}

		if (buildingLevelText != null)
		{
			int buildingLevel = BuildingItemUtil.GetItemLevelFromName(buildingModel.name);
			buildingLevelText.text = LocalizationHelper.Instance.GetText(
				"Level",
				new System.Collections.Generic.Dictionary<string, string>
				{
					{ "level", buildingLevel.ToString() }
				}
			);
		}

		if (itemLayout != null)
		{
			// Existing items are destroyed first, so repeated Populate calls replace the list
			// instead of appending to it.
			GameObjectUtil.DestroyChildren(itemLayout.gameObject);
			if (itemPrefab != null)
			{
				var bonusConfigs = BuildingResearchHelper.instance.GetActiveBonusConfigs(buildingModel.name);
				// A null config list leaves the layout empty.
				if (bonusConfigs != null)
				{
					foreach (var bonusConfig in bonusConfigs)
					{
						GameObject instance = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
						BuildingResearchMenuItem itemScript = GameObjectUtil.GetComponent<BuildingResearchMenuItem>(instance);
						if (itemScript != null)
						{
							itemScript.Populate(buildingModel, bonusConfig);
						}
					}
				}
			}
		}
	}
}
