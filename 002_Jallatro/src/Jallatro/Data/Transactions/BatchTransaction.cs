using System.Collections.Generic;
using Newtonsoft.Json;
using Jallatro.Utils;

namespace Jallatro.Data.Transactions
{
    /// <summary>
    /// Transaction used to send a batch of transactions to be fulfilled at the same time.
    /// </summary>
    public class BatchTransaction : Transaction
	{
        /// <summary>
        /// List of transactions to be sent to the server in a batch
        /// </summary>
        [JsonIgnore]
        public List<Transaction> transactions { get; private set; }

        /// <summary>
        /// Constructor for a batch transaction
        /// </summary>
		public BatchTransaction(string name, List<Transaction> transactions, Dictionary<string, object> parameters = null, Transaction.TransactionResultDelegate callback = null)
			: base(name, parameters, callback)
		{
			this.transactions = transactions;
        }

		public override void BeforeExecute()
		{
			base.BeforeExecute();

			if (transactions != null)
			{
				List<IDictionary<string, object>> dictionaries = new List<IDictionary<string, object>>();

				foreach (Transaction transaction in transactions)
				{
					transaction.BeforeExecute();
                    string serializedJson = JsonConvert.SerializeObject(transaction);
                    IDictionary<string, object> jsonDictionary = JSONUtil.DeserializeDictionary(serializedJson);
                    dictionaries.Add(jsonDictionary);
                }

				SetParameter("batch", dictionaries);
			}
		}
	}
}
