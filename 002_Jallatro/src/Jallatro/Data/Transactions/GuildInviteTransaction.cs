/*
 * Sends a guild-invite transaction whose parameters gain the invite's objectId just before
 * execution, when the model has one.
 */
using System.Collections.Generic;
using Parse;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;

namespace Jallatro.Data.Transactions
{
	public class GuildInviteTransaction : Transaction
	{
		/// <summary>
		/// Invite model
		/// </summary>
		private GuildInviteModel m_model;

		/// <summary>
		/// Constructor for a guild transaction
		/// </summary>
		public GuildInviteTransaction(string name, GuildInviteModel model, Dictionary<string, object> parameters = null, Transaction.TransactionResultDelegate callback = null)
			: base(name, parameters, callback)
		{
			m_model = model;
		}

		/// <summary>
		/// Guild invite
		/// </summary>
		public GuildInviteModel model
		{
			// This getter has no JsonIgnore, so Json.NET includes it when the transaction is
			// serialized, as BatchTransaction does.
			get { return m_model; }
		}

		public override void BeforeExecute()
		{
			base.BeforeExecute();

			// A null model or empty objectId simply leaves the parameter out.
			if (m_model != null && !string.IsNullOrEmpty(m_model.objectId))
			{
				SetParameter("objectId", m_model.objectId);
			}
		}
	}
}
