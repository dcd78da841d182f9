using System;
using Jallatro.Constants;

namespace Jallatro.Data.Models
{
	/// <summary>
	/// Loot that grants user xp.
	/// </summary>
	[Serializable]
	public class UserXPLootModel : LootModel
	{
		/// <summary>
		/// Amount of xp to give
		/// </summary>
		public int amount;

		public UserXPLootModel () : base()
		{}

		/// <summary>
		/// The loot type.
		/// </summary>
		public override LootType type
		{
			get { return LootType.UserXP; }
		}

		public override int CompareTo (object obj)
		{
			int value = 0;
				
			if (obj is UserXPLootModel) {
				var item = obj as UserXPLootModel;
				if (value == 0)
					value = -this.amount.CompareTo (item.amount);
			} else {
				value = base.CompareTo (obj);
			}
			
			return value;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Jallatro.Data.Models.UserXPLootModel"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Jallatro.Data.Models.UserXPLootModel"/>.</returns>
		public override string ToString ()
		{
			return GetType ().Name + "(id=" + id + ", amount=" + amount + ")";
		}
	}
}
