/*
 * Sends a guild transaction and, just before execution, adds the guild's objectId to its
 * parameters when the guild has one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Parse;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;

namespace Jallatro.Data.Transactions
{
	public class GuildTransaction : Transaction
	{
		/// <summary>
		/// Constructor for a guild transaction
		/// </summary>
		public GuildTransaction(string name, GuildModel model, Dictionary<string, object> parameters = null, Transaction.TransactionResultDelegate callback = null)
			: base(name, parameters, callback)
		{
			this.model = model;
		}

		/// <summary>
		/// Model to save
		/// </summary>
		[JsonIgnore]
		public GuildModel model { get; private set; }

		public override void BeforeExecute()
		{
			base.BeforeExecute();

			// When present, this objectId overwrites any objectId given in the constructor's
			// parameters; otherwise that value is sent unchanged.
			if (model != null && !string.IsNullOrEmpty(model.objectId))
			{
				SetParameter("objectId", model.objectId);
			}
		}
	}
}
