/*
 * Names of the server transactions that are sent from more than one kind of object. A harvest is
 * queued by HarvestManager and sent alone or inside a "BatchHarvest".
 */
namespace Jallatro.Data.Transactions
{
	public class TransactionConstants
	{
		public class Types
		{
			public const string Harvest = "Harvest";
		}
	}
}
