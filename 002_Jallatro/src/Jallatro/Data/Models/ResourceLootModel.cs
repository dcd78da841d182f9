/*
 * Holds a resource type and amount as loot, and orders resources against each other.
 */
using Jallatro.Helpers;
using Jallatro.Constants;
using System;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class ResourceLootModel: LootModel
	{
		public string resourceType;
		public int amount;

		public ResourceLootModel()
		{
		}

		public override LootType type
		{
			get { return LootType.Resource; }
		}
		
		public override int CompareTo(Object obj)
		{
			int compareValue = 0;
			ResourceLootModel resourceLootModel = obj as ResourceLootModel;
			if (resourceLootModel != null)
			{
				// Sort by resource type - descending by what resources are viewed first
				if (compareValue == 0)
				{
					// Negating the helper's result reverses its order, so the resource it ranks
					// higher comes first.
					compareValue = -ResourceHelper.instance.Compare(resourceType, resourceLootModel.resourceType);
				}
				
				// Sort by amount - descending by most amount
				if (compareValue == 0)
				{
					// Larger amounts come first: 200 against 50 gives -1.
					compareValue = -(amount.CompareTo(resourceLootModel.amount));
				}
			}
			else
			{
				// Against any other kind of loot it falls back to the base order, which puts
				// resources after items.
				compareValue = base.CompareTo(obj);
			}
			return compareValue;
		}
		
		public override string ToString()
		{
			return this.GetType().Name + "(id=" + id + ", resourceType=" + resourceType + ", amount=" + amount + ")";
		}
	}
}
