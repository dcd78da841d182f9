using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;

namespace Jallatro.Data.Transactions
{
    [Serializable]
	public class Transaction
	{
		/// <summary>
		/// XP delta observed in the out-of-sync transaction. Can be used to deduce the correct client state from the server state.
		/// </summary>
		private static int oosXPDelta;

		/// <summary>
		/// Level delta observed in the out-of-sync transaction. Can be used to deduce the correct client state from the server state.
		/// </summary>
		private static int oosLevelDelta;

		public delegate void TransactionResultDelegate(TransactionResult result);

		public int retryAttemptCounter;
        public string name;
        public Dictionary<string, object> parameters;

		[JsonIgnore]
		public TransactionResultDelegate callback;

		[JsonIgnore]
		public Type resultType;

        [JsonIgnore]
        public bool ignoreErrors;

        [JsonIgnore]
        public bool ignoreQueue;

        [JsonIgnore]
        public bool gateLatestContent;

        [JsonIgnore]
        public bool forceRestartOnUpdate;

        /// <summary>
        /// The identifier of the transaction; unique
        /// </summary>
		[JsonIgnore]
		public readonly string id = Guid.NewGuid().ToString();

		/// <summary>
		/// Metadata validation type for this transaction.
		/// </summary>
		[JsonIgnore]
		private MetadataValidationType m_metadataValidationType;

		/// <summary>
		/// Resources out-of-sync in transactions. Go through each out-of-sync transaction and find the deltas between the resources in the metadata.
		/// That value can then be accounted for in order to transition towards an equilibrium.
		/// </summary>
		private static Dictionary<string, int> oosResourceDeltas = new Dictionary<string, int>();

		/// <summary>
		/// Metadata validation type for this transaction.
		/// </summary>
		[JsonIgnore]
		public MetadataValidationType metadataValidationType
		{
			get { return m_metadataValidationType; }
			set
			{
				m_metadataValidationType = value;

				if (m_metadataValidationType == MetadataValidationType.BeforeSuccess)
				{
					metadata = MonoBehaviourSingleton<UserManager>.instance.metadata.Clone() as UserMetadataModel;
				}
			}
		}

		/// <summary>
		/// If using MetadataValidationType.BeforeSuccess, this is the metadata snapshot as it exists before the server returns the result.
		/// </summary>
		[JsonIgnore]
		public UserMetadataModel metadata { get; private set; }

		[JsonIgnore]
		private bool m_encrypt;

		/// <summary>
        /// Flag indicating if the data should be encrypted before sending and decrypted after receiving.
        /// If encryption is enabled request transactions should either be able to decrypt or ignore the encrypted data.
        /// </summary>
		public bool encrypt
		{
			get { return m_encrypt; }
			set
			{
				m_encrypt = value;
			}
		}

        /// <summary>
        /// Construct a transaction given the transaction name and the completion handler
        /// </summary>
        /// <param name="name">the name of the transaction (name on cloud)</param>
        /// <param name="callback">the callback that is called upon completion</param>
        public Transaction(string name, TransactionResultDelegate callback = null)
		{
			this.name = name;
			this.callback = callback;

			if (name != "GetUserData")
			{
				SetParameter("transactionTime", TimeHelper.instance.serverTime);
			}
        }

        /// <summary>
        /// Construct a transaction given the transaction name and the completion handler
        /// </summary>
        /// <param name="name">the name of the transaction (name on cloud)</param>
        /// <param name="parameters">the list of parameters to be passed to the cloud code</param>
        /// <param name="callback">the cal backthat will be called upon completion</param>
        public Transaction(string name, Dictionary<string, object> parameters, TransactionResultDelegate callback = null) : this(name, callback)
        {
			if (parameters != null)
			{
				foreach (KeyValuePair<string, object> pair in parameters)
				{
					SetParameter(pair.Key, pair.Value);
				}
			}
        }

        /// <summary>
        /// Grab a value for the given parameter
        /// </summary>
        /// <param name="key">the key to look for</param>
        /// <returns>the value associated with the key or null if not found</returns>
        public object GetParameter(string key)
        {
			object result = null;
			if (parameters != null)
			{
				parameters.TryGetValue(key, out result);
			}
            return result;
        }

        /// <summary>
        /// set a value for a given parameter key
        /// </summary>
        /// <param name="key">the key to set the value for</param>
        /// <param name="value">the value to set</param>
        public void SetParameter(string key, object value)
        {
            if(parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }

			parameters[key] = value;
        }

		/// <summary>
		/// Before the transaction is sent, this method is called so parameters can be updated.
		/// </summary>
		public virtual void BeforeExecute()
		{
			if (parameters == null)
			{
				parameters = new Dictionary<string, object>();
			}
		}

        /// <summary>
        /// On success of the transaction.
        /// </summary>
        /// <param name="result"></param>
        public virtual void OnSuccess(TransactionResult result)
		{
			UserMetadataModel resultMetadata = null;
			Dictionary<string, object> data = result.data as Dictionary<string, object>;
			if(data != null && data.ContainsKey("metadata"))
			{
				Parse.ParseObject metadataParseObject = data["metadata"] as Parse.ParseObject;
				if(metadataParseObject != null)
				{
					resultMetadata = new UserMetadataModel(metadataParseObject);
				}
			}

			// Validate current metadata with result metadata if set to validate before onSuccess call.
			if (m_metadataValidationType == MetadataValidationType.BeforeSuccess)
			{
				ValidateMetadata(resultMetadata, metadata);
			}

			if (gateLatestContent)
			{
				MonoBehaviourSingleton<UltraAssetManager>.instance.CheckAndDownloadMissingContent(() => {
					if (null != callback)
					{
						callback(result);

						// Validate current metadata with result metadata if set to validate after onSuccess call.
						if (m_metadataValidationType == MetadataValidationType.AfterSuccess)
						{
							ValidateMetadata(resultMetadata, MonoBehaviourSingleton<UserManager>.instance.metadata);
						}
					}
				}, forceRestartOnUpdate, true);
			}
			else if (null != callback)
			{
				callback(result);

				// Validate current metadata with result metadata if set to validate after onSuccess call.
				if (m_metadataValidationType == MetadataValidationType.AfterSuccess)
				{
					ValidateMetadata(resultMetadata, MonoBehaviourSingleton<UserManager>.instance.metadata);
				}
			}
		}

		/// <summary>
		/// Validates the current metadata values with the metadata values in the result. If a discrepency exists, an error with debug information will log.
		/// Note there are special cases where values can be updated on the client when they should only update on the server, so this
		/// validation should not be used universally. Transactions should check if resources are changing and if not, can flip out-of-sync flag
		/// to false, then log accordingly.
		/// </summary>
		/// <param name="resultMetadata">The metadata object found on the transaction result</param>
		/// <param name="metadata">The metadata object found on the user manager instance</param>
		private void ValidateMetadata(UserMetadataModel resultMetadata, UserMetadataModel metadata)
		{
			if (resultMetadata != null)
			{
				if (resultMetadata.resources != null)
				{
					bool hasResourceDeltaChanged = false;
					Dictionary<string, int> clientResourceDictionary = new Dictionary<string, int>();
					Dictionary<string, int> serverResourceDictionary = new Dictionary<string, int>();

					foreach (KeyValuePair<string, int> kvp in resultMetadata.resources)
					{
						string resourceKey = kvp.Key;
						int serverResourceValue = kvp.Value;
						int clientResourceValue = 0;

						if (metadata.resources.TryGetValue(resourceKey, out clientResourceValue))
						{
							if (clientResourceValue != serverResourceValue)
							{
								int delta = clientResourceValue - serverResourceValue;
								int resourceOosDelta = 0;
								oosResourceDeltas.TryGetValue(resourceKey, out resourceOosDelta);

								// Check if the resource has not necessarily changed since last transaction. This can happen if the transaction is being retried.
								if (delta != resourceOosDelta)
								{
									oosResourceDeltas[resourceKey] = delta;
									clientResourceDictionary.Add(resourceKey, clientResourceValue);
									serverResourceDictionary.Add(resourceKey, serverResourceValue);
									hasResourceDeltaChanged = true;
								}
							}
							else
							{
								oosResourceDeltas.Remove(resourceKey);
							}
						}
					}

					if (hasResourceDeltaChanged)
					{
						Debug.LogError("Resources out-of-sync. Transaction:" + name + " TransactionDetails:" + ToSerializeJson() +
							" OOSResources:" + JsonConvert.SerializeObject(oosResourceDeltas) +
							" ClientResources:" + JsonConvert.SerializeObject(clientResourceDictionary) +
							" ServerResources:" + JsonConvert.SerializeObject(serverResourceDictionary));
					}
				}

				// Check if user xp or level is out of sync by comparing with the delta values. User xp and level is sent with every transaction so we can
				// count on the payload being consistent.
				bool hasOutOfSyncXPLevel = false;
				int xpDelta = metadata.xp - resultMetadata.xp;
				if (xpDelta != 0 && xpDelta != oosXPDelta)
				{
					oosXPDelta = xpDelta;
					hasOutOfSyncXPLevel = true;
				}
				else if (xpDelta == 0)
				{
					oosXPDelta = 0;
				}
				int levelDelta = metadata.level - resultMetadata.level;
				if (levelDelta != 0 && levelDelta != oosLevelDelta)
				{
					oosLevelDelta = levelDelta;
					hasOutOfSyncXPLevel = true;
				}
				else if (levelDelta == 0)
				{
					oosLevelDelta = 0;
				}

				if (hasOutOfSyncXPLevel)
				{
					Debug.LogError("User xp and level out-of-sync. Transaction:" + name + " TransactionDetails:" + ToSerializeJson() +
						" OOSXP:" + oosXPDelta + " ClientXP:" + metadata.xp + " ServerXP:" + resultMetadata.xp +
						" OOSLevel:" + oosLevelDelta + " ClientLevel:" + metadata.level + " ServerLevel:" + resultMetadata.level);
				}
			}
			else
			{
				Debug.LogError("Transaction has metadata validation enabled, but result did not contain metadata value. Transaction:" + name + " TransactionDetails:" + ToSerializeJson());
			}
		}

		/// <summary>
		/// Returns the transaction information as a serialized json object. Used for tracking OOS transactions.
		/// </summary>
		/// <returns></returns>
		public string ToSerializeJson()
		{
			return JsonConvert.SerializeObject(this); ;
		}

		/// <summary>
		/// The type of metadata validation to perform on result of a transaction.
		/// </summary>
		public enum MetadataValidationType
		{
			/// <summary>
			/// Do not validate metadata after a successful transaction.
			/// </summary>
			None,

			/// <summary>
			/// Validate the metadata before calling the result callback on a successful transaction.
			/// </summary>
			BeforeSuccess,

			/// <summary>
			/// Validate the metadata after calling the result callback on a successful transaction.
			/// </summary>
			AfterSuccess
		}
	}
}
