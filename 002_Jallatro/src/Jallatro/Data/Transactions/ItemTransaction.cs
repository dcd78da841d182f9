using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Jallatro.Data.Models;

namespace Jallatro.Data.Transactions
{
	/// <summary>
	/// Transaction that sends a single item to the server.
	/// </summary>
	public class ItemTransaction : Transaction
	{
		/// <summary>
		/// Constructor for a item transaction
		/// </summary>
		public ItemTransaction(string name, ItemModel model, Dictionary<string, object> parameters = null, Transaction.TransactionResultDelegate callback = null)
			: base(name, parameters, callback)
		{
			this.model = model;
			SetParameter("item", model.Pack());
		}

		/// <summary>
		/// Model to save
		/// </summary>
		[JsonIgnore]
		public ItemModel model { get; private set; }

		public override void BeforeExecute()
		{
			base.BeforeExecute();

			if (model != null && !string.IsNullOrEmpty(model.objectId))
			{
				SetParameter("objectId", model.objectId);
			}
			else
			{
				Debug.LogError("model or model.objectId is not set. Transaction:" + name + " TransactionDetails:" + ToSerializeJson());
			}
		}
	}
}
