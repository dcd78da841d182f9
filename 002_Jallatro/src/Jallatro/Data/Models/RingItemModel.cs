/*
 * Marks an equipment item as a ring through its type.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class RingItemModel: EquipmentItemModel
	{
		public override ItemType type
		{
			get { return ItemType.RingItem; }
		}
	}
}
