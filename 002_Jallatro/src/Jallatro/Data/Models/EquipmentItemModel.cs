/*
 * Experiential item that can record the object id of a unit, and reports its type as
 * EquipmentItem.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class EquipmentItemModel : ExperientialItemModel
	{
		public string unitObjectId;

		public EquipmentItemModel() : base()
		{
		}

		public override ItemType type
		{
			get { return ItemType.EquipmentItem; }
		}
	}
}
