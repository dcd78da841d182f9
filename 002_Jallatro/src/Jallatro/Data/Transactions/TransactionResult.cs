using System.Collections;
using System.Collections.Generic;
using System;
using Jallatro.Utils;

namespace Jallatro.Data.Transactions
{
	public class TransactionResult
    {
        /// <summary>
        /// Transaction keys returned from server
        /// </summary>
        private const string DATA_KEY = "data";
        private const string ERROR_KEY = "error";
        private const string SERVER_TIME_KEY = "serverTime";
        private const string SUCCESS_KEY = "success";
        private const string UPDATE_KEY = "update";
        private const string UPDATE_URL_KEY = "updateUrl";
        private const string CRYPT_KEY = "0000";
        private const string CRYPT_IV = "0001";

        /// <summary>
        /// The transaction associated with this result
        /// </summary>
        public Transaction transaction;

        /// <summary>
        /// The transaction success flag
        /// </summary>
        public bool success;

        /// <summary>
        /// The timestamp the server responded
        /// </summary>
        /// <returns></returns>
        public int serverTime;

        /// <summary>
        /// The transaction result data object
        /// </summary>
        public object data;

        /// <summary>
        /// The transaction error, set when the transaction fails
        /// </summary>
        public string errorCode;

        /// <summary>
        /// The transaction error, set when the transaction fails
        /// </summary>
        public string errorMessage;

        /// <summary>
        /// Extra parameters sent from the server
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, object> errorParams;

        /// <summary>
        /// The result was an app-safe transaction failure
        /// </summary>
        /// <returns></returns>
		public bool isWarning;

        /// <summary>
        /// If the result isWarning, this is the type of warning that occured
        /// </summary>
        /// <returns></returns>
        public TransactionWarning warningType;
        

        /// <summary>
        /// True when the client needs to update
        /// </summary>
        /// <returns></returns>
        public bool update;

        /// <summary>
        /// The url to send the user to update the client manually
        /// </summary>
        /// <returns></returns>
        public string updateUrl;

        /// <summary>
        /// Construct a transaction result given the call result handler
        /// </summary>
        /// <param name="result">the result of executing the transaction on the server (dictionary)</param>
		public TransactionResult(object result)
        {
            Dictionary<string, object> dictResult = result as Dictionary<string, object>;
            if(dictResult != null)
            {
                if (dictResult.ContainsKey(SUCCESS_KEY))
                {
					success = (bool)dictResult[SUCCESS_KEY];
                }

                if (dictResult.ContainsKey(SERVER_TIME_KEY))
                {
					serverTime = Convert.ToInt32(dictResult[SERVER_TIME_KEY]);
                }

                if (dictResult.ContainsKey(DATA_KEY))
                {
                    Dictionary<string, object> packet = dictResult[DATA_KEY] as Dictionary<string, object>;
                    if(packet != null && packet.ContainsKey(CRYPT_KEY))
                    {
                        string enc = packet[CRYPT_KEY] as string;
                        string iv = packet[CRYPT_IV] as string;
                        data = SecurityUtil.DecryptResponse(enc, iv);
                    }      
                    else
                    {
						data = dictResult[DATA_KEY];
                    }
                }

                if (dictResult.ContainsKey(ERROR_KEY))
                {
                    object error = dictResult[ERROR_KEY];
                    Dictionary<string, object> dictError = error as Dictionary<string, object>;
                    if (dictError != null)
                    {
                        object message = null;
                        if (dictError.TryGetValue("message", out message) && message != null)
                        {
                            errorMessage = message.ToString();
                        }

                        object code = null;
                        if (dictError.TryGetValue("code", out code) && code != null)
                        {
                            errorCode = code.ToString();
                        }

                        object errorParameters = null;
                        if (dictError.TryGetValue("params", out errorParameters) && errorParameters != null)
                        {
                            errorParams = errorParameters as Dictionary<string, object>;
                        }
                    }
                    else
                    {
                        errorMessage = error + "";
                    }
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    try
                    {
                        warningType = (TransactionWarning)Enum.Parse(typeof(TransactionWarning), errorMessage);
                        isWarning = true;
                    }
                    catch (ArgumentException) { }
                }

                if (dictResult.ContainsKey(UPDATE_KEY))
                {
					update = (bool)dictResult[UPDATE_KEY];
                }

                if (dictResult.ContainsKey(UPDATE_URL_KEY))
                {
					updateUrl = dictResult[UPDATE_URL_KEY].ToString();
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("Unable to parse transaction result.");
            }
        }
    }
}
