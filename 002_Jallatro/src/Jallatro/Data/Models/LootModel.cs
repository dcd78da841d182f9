/*
 * Serves as the base for loot entries: a type tag, a shallow MemberwiseClone copy, and an ordering
 * by kind.
 */
using System;
using Jallatro.Helpers;
using Jallatro.Constants;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class LootModel: IComparable, ICloneable
	{
		public string id;
		
		public LootModel()
		{
		}

		public virtual LootType type
		{
			get { return LootType.None; }
		}

		public Object Clone()
  		{
			return this.MemberwiseClone();
  		}

		/// <summary>
		/// Puts item loot first, user XP next and resources last. An ItemLootModel always returns
		/// -1 and a ResourceLootModel 1, whatever the argument is; XP against XP gives 0.
		/// </summary>
		public virtual int CompareTo(Object obj)
		{
			int compareValue = 0;
			if (this is ItemLootModel)
			{
				compareValue = -1;
			}
			else if (this is UserXPLootModel)
			{
				if (obj is ItemLootModel)
				{
					compareValue = 1;
				}
				else if (obj is ResourceLootModel)
				{
					compareValue = -1;
				}
			}
			else if (this is ResourceLootModel)
			{
				compareValue = 1;
			}
			return compareValue;
		}
		
		public override string ToString()
		{
			return this.GetType().Name + "(id=" + id + ")";
		}
	}
}
