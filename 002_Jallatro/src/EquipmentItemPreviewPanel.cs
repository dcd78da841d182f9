/*
 * Shows a piece of equipment in a dialog, popping it in when asked.
 */
using Jallatro.Data.Models;
using Jallatro.Utils;

public class EquipmentItemPreviewPanel : GameObjectPreviewPanel
{
	public void Populate(EquipmentItemModel model, bool popIn = false)
	{
		ShowObject((model != null) ? ItemUtil.InstantiateItem(model) : null, popIn);
	}
}
