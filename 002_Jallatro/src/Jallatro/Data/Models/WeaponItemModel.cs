using System;

namespace Jallatro.Data.Models
{
	/// <summary>
	/// WeaponItemModel.
	/// </summary>
	[Serializable]
	public class WeaponItemModel : EquipmentItemModel
	{
		public WeaponItemModel () : base()
		{}

		/// <summary>
		/// The item type.
		/// </summary>
		public override ItemType type
		{
			get { return ItemType.WeaponItem; }
		}
	}
}
