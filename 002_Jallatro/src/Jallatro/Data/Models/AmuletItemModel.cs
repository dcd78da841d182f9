/*
 * Equipment item subtype that differs only in reporting its type as AmuletItem.
 */
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class AmuletItemModel : EquipmentItemModel
	{
		public AmuletItemModel() : base()
		{
		}

		public override ItemType type
		{
			get { return ItemType.AmuletItem; }
		}
	}
}
