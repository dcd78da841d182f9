/*
 * Sends named Parse cloud-function calls so that queued transactions wait while one is in flight,
 * and transactions flagged ignoreQueue bypass the line. AddTransaction stamps system, version,
 * quest and achievement data onto each transaction, then executes, queues or parks it depending on
 * the paused flag and the current transaction. Results return to the main thread through Loom and
 * route to success, warning, update or error handling; a finished queued transaction starts the
 * next. Failures retry with a configurable delay and limit, and several failure paths set a flag
 * that blocks all later execution until Reset.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Linq;
using Jallatro;
using System;
using Jallatro.Data.Transactions;
using System.Collections;
using System.Reflection;
using Jallatro.Utils;
using Jallatro.Helpers;

public class TransactionManager : MonoBehaviourSingleton<TransactionManager>
{
	/// <summary>
	/// Compile-time off, so only transactions with encrypt set go through
	/// SecurityUtil.EncryptRequest.
	/// </summary>
	private const bool ENCRYPT_ALL_TRANSACTIONS = false;
	
	private const int MAX_RETRY_ATTEMPTS = 3;
	private const int RETRY_DELAY_SECONDS = 1;
	
	public LogType debugLogLevel = LogType.Warning;

	// If in offline mode, this manager does nothing
	private bool m_offlineMode = true;

	private bool m_initialized;
	private bool m_paused;
	/// <summary>
	/// Once set, ExecuteTransaction refuses every transaction; only Reset or Initialize clears it.
	/// </summary>
	private bool m_exceptionOccurred;
	
	/// <summary>
	/// The queued transaction awaiting its server result; while it is non-null, newly added queued
	/// transactions wait in m_transactionQueue. ignoreQueue transactions never occupy it.
	/// </summary>
	private Transaction m_currentTransaction;
	
	// A list to contain the queued transactions to be processed
	private List<Transaction> m_transactionQueue = new List<Transaction>();

	// A list to contain transactions that are marked as non queue; always immediately executed regardless of queuing
	private List<Transaction> m_transactionNonQueue = new List<Transaction>();
	
	/// <summary>
	/// Holds every message passed to Log whatever debugLogLevel is, for GetLogMessages.
	/// </summary>
	private List<string> m_log = new List<string>();

	public bool initialized
	{
		get { return m_initialized; }
	}

	public bool offlineMode
	{
		get { return m_offlineMode; }
		set { m_offlineMode = value; }
	}
	
	public bool paused
	{
		get { return m_paused; }
		set 
		{ 			
			m_paused = value;
			
			// When un-pausing, we should process the next transaction and commit any transactions marked as non-queue
			if(!m_paused)
			{
				// Starts the queue head without consulting m_currentTransaction.
				ExecuteNextTransaction();
				
				if(m_transactionNonQueue != null && m_transactionNonQueue.Count > 0)
				{
					foreach(Transaction t in m_transactionNonQueue)
					{
						ExecuteTransaction(t);
					}

					// Cleared after the loop, so each parked transaction is attempted once here.
					m_transactionNonQueue.Clear();
				}
			}
		}
	}
	
	void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
	}
	
	/// <summary>
	/// Leaves m_offlineMode and the non-queue list unchanged; clearing the exception flag lets
	/// execution resume after a halt.
	/// </summary>
	public void Reset()
	{
		m_initialized = false;
		m_paused = false;
		m_exceptionOccurred = false;
		m_currentTransaction = null;
		m_transactionQueue.Clear();
		m_log.Clear();
	}

	/// <summary>
	/// Required before anything runs, since ExecuteTransaction checks m_initialized.
	/// </summary>
	public void Initialize()
	{
		Reset();
		m_initialized = true;
	}

	public void AddTransaction(Transaction transaction)
	{
		// Bail if in offline mode
		if(m_offlineMode == false)
		{		
			// Set the default parameters for the transaction
			SetSystemTransactionParameters(transaction);
			
			// Handle queuing logic
			if(m_paused)
			{			
				// While paused nothing executes; the non-queue list runs right after the queue
				// head on un-pause, and queued transactions keep their add order.
				if(transaction.ignoreQueue)
				{
					// If this transaction isn't supposed to get queued, add it to the non-queue list
					m_transactionNonQueue.Add(transaction);
				}
				else
				{
					// We are paused, so just stick the transaction into the queue
					m_transactionQueue.Add(transaction);
				}
			}
			else
			{
				// ignoreQueue transactions run even while another is in flight, so several server
				// calls can be outstanding at once.
				if(m_currentTransaction == null || transaction.ignoreQueue)
				{
					// We're not paused and there's no transaction in progress, so just process immediately
					ExecuteTransaction(transaction);
				}
				else
				{
					// A transaction is in progress, so add our transaction to the queue
					m_transactionQueue.Add(transaction);
				}
			}
		}
	}

	/// <summary>
	/// Payloads are gathered when the transaction is added, not when it executes, so a queued
	/// transaction carries the quest and achievement state of its enqueue time; null or empty
	/// collections add no parameter.
	/// </summary>
	private void SetSystemTransactionParameters(Transaction transaction)
	{
		transaction.SetParameter("systemInfo", SystemInfoHelper.instance.systemInfo);
		transaction.SetParameter("versionInfo", SystemInfoHelper.instance.versionInfo);
		
		var questUpdates = QuestManager.instance.GetAllTransactionPayloads();

		if (questUpdates != null && questUpdates.Count > 0)
		{
			transaction.SetParameter("questUpdates", questUpdates);
		}

		var achievementUpdates = AchievementManager.instance.GetAllTransactionPayloads();

		if (achievementUpdates != null && achievementUpdates.Count > 0)
		{
			transaction.SetParameter("achievementUpdates", achievementUpdates);
		}
	}
	
	private void ExecuteTransaction(Transaction transaction)
	{
		// When not initialized or paused, the transaction is neither run nor stored.
		if (m_initialized && !m_paused)
		{
			if (!m_exceptionOccurred)
			{
				if (!transaction.ignoreQueue)
				{
					// Only queued transactions become current, which is what makes AddTransaction
					// queue later ones.
					m_currentTransaction = transaction;
				}

				transaction.BeforeExecute();
				
				// Logged before encryption, so the log shows plain parameters.
				Log("ExecuteTransaction: " + transaction.name + " - " + JsonConvert.SerializeObject(transaction.parameters), LogType.Log);

				// Encrypt transactions if the entire transaction set or the current transaction was set to encrypted
				var parameters = transaction.parameters;
                
				if (ENCRYPT_ALL_TRANSACTIONS || transaction.encrypt)
				{
					parameters = SecurityUtil.EncryptRequest(transaction.parameters);
				}

				// The continuation can run off the main thread, so the result is handed to Loom
				// and OnTransactionComplete runs on the main thread where Unity calls are allowed.
				ParseCloud.CallFunctionAsync<object>(transaction.name, parameters).ContinueWith(task =>
				{
					Loom.QueueOnMainThread(() =>
					{
						OnTransactionComplete(transaction, task);
					});
				});
			}
			else
			{
				Debug.LogWarning("A transaction exception has occurred.  No more transactions will be executed.");
			}
		}
	}
	
	private void ExecuteNextTransaction()
	{
		// Execute the next transaction only if we're not paused, and there's at least one transaction in the queue
		if(m_transactionQueue.Count > 0 && !m_paused)
		{
			// First in, first out; DelayedRetryTransaction reinserts at index 0 so a retried
			// transaction keeps its place ahead of later ones.
			Transaction transaction = m_transactionQueue[0];
			m_transactionQueue.RemoveAt(0);
			ExecuteTransaction(transaction);
		}
	}
		
	private void RetryTransaction(string faultMessage, Transaction transaction)
	{
		// The counter lives on the transaction and this class never resets it, so it counts every
		// retry of that transaction.
		transaction.retryAttemptCounter++;
		
		int maxServerRetries = 0;
		ParseConfig.CurrentConfig.TryGetValue("MaxServerRetries", out maxServerRetries);
		// The config value wins only when positive. With no MaxServerRetries the limit is 3:
		// failures one to three retry, the fourth sets the exception flag and shows the
		// retry-limit dialog.
		int maxServerRetriesToUse = maxServerRetries > 0 ? maxServerRetries : MAX_RETRY_ATTEMPTS;
		
		if(transaction.retryAttemptCounter <= maxServerRetriesToUse)
		{	
			// Log operational error
			Log(faultMessage, LogType.Warning);

			// Retry the transaction
			Log("RetryTransaction: " + transaction.name, LogType.Log);
			// m_currentTransaction still points at this transaction during the delay, so newly
			// added queued transactions keep waiting.
			StartCoroutine(DelayedRetryTransaction(transaction));
		}
		else
		{
			// Log out of service error
			Log("Exceeded retry attempt limit.", LogType.Warning);
			LogClientOOS(faultMessage, transaction);
			TrackOOS(faultMessage);

			// Set exception flag so that further transactions aren't executed
			m_exceptionOccurred = true;
			
			// Display error dialog
			string strErrorMessage = LocalizationHelper.Instance.GetText("Error_RetryLimit");
			DialogHelper.DisplayErrorDialog(strErrorMessage);
		}
	}
	
	private IEnumerator DelayedRetryTransaction(Transaction transaction)
	{
		int serverRetryDelay = 0;
		ParseConfig.CurrentConfig.TryGetValue("RetryDelaySeconds", out serverRetryDelay);
		// RetryDelaySeconds from config when positive, otherwise 1 second.
		int retryDelay = serverRetryDelay > 0 ? serverRetryDelay : RETRY_DELAY_SECONDS;
		yield return new WaitForSeconds(retryDelay);
		// Pause is rechecked after the wait because ExecuteTransaction would skip a paused call
		// and the retry would be lost.
		if (m_paused)
		{
			if (transaction.ignoreQueue)
			{
				m_transactionNonQueue.Add(transaction);
			}
			else
			{
				// Put the transaction back at the head of the queue so it runs when un-paused
				m_transactionQueue.Insert(0, transaction);
			}
		}
		else
		{
			ExecuteTransaction(transaction);
		}
	}

	public IList<int> GetServerRetryCodes()
	{
		IList<int> serverRetryCodes = null;
		ParseConfig.CurrentConfig.TryGetValue("RetryCodes", out serverRetryCodes);

		List<int> codesToUse = new List<int>();
		if (serverRetryCodes == null)
		{
			codesToUse = new List<int>();
			// Without RetryCodes in config the list holds only Parse's timeout error code; each
			// call returns a new list.
			int parseServerErrorCode = Convert.ToInt32(ParseException.ErrorCode.TimeoutError);
			codesToUse.Add(parseServerErrorCode);
		}
		else
		{
			foreach (var code in serverRetryCodes)
			{
				codesToUse.Add(code);
			}
		}

		return codesToUse;
	}

	private void OnTransactionComplete(Transaction transaction, Task<object> task)
	{
		// Check if we got an error
		if (task.IsCanceled)
		{
			OnTransactionCanceled(transaction, task);
		}
		else if (task.IsFaulted) 
		{
			OnTransactionFaulted(transaction, task);
		}
		else
		{
			Log("OnTransactionComplete: " + transaction.name + " - " + JsonConvert.SerializeObject(task.Result), LogType.Log);

			// resultType is used only if it derives from TransactionResult, and the chosen type
			// must declare a public constructor taking one object, which receives the raw cloud
			// result.
			var type = transaction.resultType != null && typeof(TransactionResult).IsAssignableFrom(transaction.resultType)
				? transaction.resultType
				: typeof(TransactionResult);

			ConstructorInfo Constructor = type.GetConstructor(new[] { typeof(object) });
			TransactionResult result = (TransactionResult)Constructor.Invoke(new[] { task.Result });
			
			if (result != null)
			{ 
				result.transaction = transaction;

				// Order matters: ignoreErrors forces the success path even on failure, and the
				// update check comes before the warning check.
				if (result.success || result.transaction.ignoreErrors)
				{
					OnTransactionSuccess(transaction, result);
				}
                else if (result.update)
                {
                    ShowUpdateDialog(result);
                }
				else if (result.isWarning)
				{
					OnTransactionWarning(transaction, result);
				}
				else
				{
					OnTransactionError(transaction, result);
				}
			}
			else
			{
				Log("Failed to cast TransactionResult", LogType.Error);
			}
		}
	}

	private void OnTransactionCanceled(Transaction transaction, Task<object> task)
	{
		Log("OnTransactionCanceled: " + transaction.name, LogType.Warning);
		AnalyticsHelper.TrackError("transaction", new Dictionary<string, object>
		{
			{ "code", "TransactionCancelled" },
			{ "message", "canceled" }
		});

		// Cancellation is checked as code 0, so it retries only when the retry code list contains
		// 0; the non-retry path leaves m_currentTransaction and the exception flag as they are.
		bool doRetry = ErrorTypeIsEligibleForRetry(0);
		if (doRetry)
		{
			RetryTransaction("TransactionCancelled", transaction);
		}
		else
		{
			string faultMessage = "Transaction:" + transaction.name + " canceled";
			TrackOOS(faultMessage);
			LogClientOOS(faultMessage, transaction);
			string strErrorMessage = LocalizationHelper.Instance.GetText("Error_OOS");
			DialogHelper.DisplayErrorDialog(strErrorMessage);
		}
	}

	private void OnTransactionFaulted(Transaction transaction, Task<object> task)
	{
		List<string> messageSummaryList = new List<string>();

		// Turns false at the first inner exception whose code is not a retry code, after which
		// codes are only summarized; a retry happens only if every code qualifies or there are no
		// inner exceptions.
		bool doRetry = true;
		foreach (Exception innerException in task.Exception.InnerExceptions)
		{
			string errorCode = "none";
			string errorMessage = "none";

			// Extract the actual error code, if available, using the nested values of the exception.
			if (innerException is ParseException)
			{
				ParseException exception = innerException as ParseException;
				errorCode = exception.Code.ToString();

				if (!string.IsNullOrEmpty(exception.Message))
				{
					errorMessage = exception.Message;
				}
			}
			else
			{
				errorMessage = innerException.Message;
			}

			if (doRetry)
			{
				var codeValue = EnumUtil.Parse<ParseException.ErrorCode>(errorCode);
				int errorCodeInt = Convert.ToInt32(codeValue);
				// The enum name from exception.Code is parsed back and its numeric value appended
				// as a bracketed number, which is the value checked against the retry list.
				errorCode += "[" + errorCodeInt.ToString() + "]";

				int errorCodeIntResult = 0;
				int.TryParse(errorCodeInt.ToString(), out errorCodeIntResult);

				doRetry = ErrorTypeIsEligibleForRetry(errorCodeIntResult);
			}

			messageSummaryList.Add("Code:" + errorCode + " Message:" + errorMessage);
		}

		// All inner-exception summaries are joined with commas after the transaction name.
		string faultMessage = "Transaction:" + transaction.name + " " + string.Join(",", messageSummaryList.ToArray());

		if (doRetry)
		{
			RetryTransaction(faultMessage, transaction);
		}
		else
		{
			TrackOOS(faultMessage);
			LogClientOOS(faultMessage, transaction);
			string strErrorMessage = LocalizationHelper.Instance.GetText("Error_OOS");
			DialogHelper.DisplayErrorDialog(strErrorMessage);
		}
	}

	private bool ErrorTypeIsEligibleForRetry(int errorCode)
	{
		return GetServerRetryCodes().Contains(errorCode);
	}

	private void LogClientOOS(string faultMessage, Transaction transaction)
	{
		Log("ClientOOS: " + faultMessage + " TransactionDetails:" + transaction.ToSerializeJson(), LogType.Error);
	}

	private void TrackOOS(string faultMessage)
	{
		AnalyticsHelper.TrackError("transaction", new Dictionary<string, object>
		{
			{ "code", "TransactionOOS" },
			{ "message", faultMessage }
		});
	}

	private void OnTransactionSuccess(Transaction transaction, TransactionResult result)
	{
		// Only update server time for successful results
		TimeHelper.instance.serverTime = result.serverTime;

		// Perform our subclass functionality
		transaction.OnSuccess(result);

		// Transaction is complete
		if (m_currentTransaction == transaction)
		{
			// The equality check stops an ignoreQueue transaction from clearing a queued
			// transaction still in flight.
			m_currentTransaction = null;
		}

		QuestManager.instance.ActivateNewQuests();

		// Process the next transaction in the queue
		if (!transaction.ignoreQueue)
		{
			// Only queued transactions advance the queue, since ignoreQueue ones never held it.
			ExecuteNextTransaction();
		}

		if (UserManager.instance.initialized)
		{
			// Notifications are rescheduled only once the user manager reports initialized.
			StartCoroutine(NotificationManager.instance.FlushAndScheduleNotifications());
		}
	}
	
	private void OnTransactionWarning(Transaction transaction, TransactionResult result)
	{
		// Only update server time for successful results
		TimeHelper.instance.serverTime = result.serverTime;

		// Perform our subclass functionality
		transaction.OnSuccess(result);

		// Transaction is complete - do not block next commands for warning transactions
		if (m_currentTransaction == transaction)
		{
			m_currentTransaction = null;
		}
		
		// Unlike success, a warning shows an alert with the warning type name and skips quest
		// activation and notification scheduling.
		DialogHelper.DisplayAlert(result.warningType.ToString());

		if (!transaction.ignoreQueue)
		{
			ExecuteNextTransaction();
		}
	}

	private void OnTransactionError(Transaction transaction, TransactionResult result)
	{
        int errorCodeResult = 0;

		string faultMessage = "PromiseError:";

        // A null-user result skips retry: it tracks and logs an invalid token and shows the error
        // dialog without setting the exception flag.
        if (result.errorCode == "__nullUser")//got nulluser error
        {
			Debug.Log("RE-AUTH");
			TrackOOS("Invalid token");
			LogClientOOS("Invalid token", transaction);

			string strErrorMessage = LocalizationHelper.Instance.GetText("Error_OOS");
			DialogHelper.DisplayErrorDialog(strErrorMessage);
        }
        else
        {
            if (!string.IsNullOrEmpty(result.errorCode))
            {
                faultMessage += " [" + result.errorCode + "]";
                // A non-numeric code leaves 0. Example: code 141 with message bad gives
                // PromiseError: [141] "bad", retried only if 141 is a retry code.
                int.TryParse(result.errorCode, out errorCodeResult);
            }

            if (!string.IsNullOrEmpty(result.errorMessage))
            {
                faultMessage += " \"" + result.errorMessage + "\"";
            }

            bool doRetry = ErrorTypeIsEligibleForRetry(errorCodeResult);

            string faultTitle = " Transaction:" + transaction.name + " " + faultMessage;
            if (result.errorParams != null)
            {
                faultTitle += " ErrorParams:" + JsonConvert.SerializeObject(result.errorParams);
            }

            if (!doRetry)
            {
                // Halts all later transactions; the failed one also remains m_currentTransaction.
                m_exceptionOccurred = true;
                TrackOOS(faultTitle);
                LogClientOOS(faultTitle, transaction);

                string strErrorMessage = LocalizationHelper.Instance.GetText("Error_OOS");
                DialogHelper.DisplayErrorDialog(strErrorMessage);
            }
            else
            {
                RetryTransaction(faultTitle, transaction);
            }
        }
    }

	private void Log(string message, LogType logType = LogType.Log)
	{
		m_log.Add(message);
		
		// Unity's LogType runs Error 0, Assert 1, Warning 2, Log 3, Exception 4, so at the default
		// Warning level errors, asserts and warnings print while Log and Exception messages are
		// only stored.
		if(debugLogLevel >= logType)
		{
			switch(logType)
			{
				case LogType.Assert:
				case LogType.Error:
				case LogType.Exception:
					Debug.LogError(message);
					break;
				case LogType.Warning:
					Debug.LogWarning(message);
					break;
				default:
					Debug.Log(message);
					break;
			}
		}
	}

	public string GetLogMessages(int limit = int.MaxValue, bool reverse = false)
	{
		string result = string.Empty;
		
		// Takes the newest entries. Example: 10 entries and limit 3 give startIndex 7 and count 3,
		// entries 7 to 9; reverse puts the newest first. A zero or negative limit makes count
		// nonpositive and returns an empty string.
		int startIndex = Mathf.Max(m_log.Count - limit, 0);
		int count = Mathf.Min(limit, m_log.Count);
		
		if(count > 0)
		{
			List<string> lines = m_log.GetRange(startIndex, count);
			
			if(reverse)
			{
				lines.Reverse();
			}
			
			result = string.Join("\n", lines.ToArray());
		}
		
		return result;
	}
	
	public int GetTransactionQueueCount()
	{
		return m_transactionQueue.Count;
	}

    private void ShowUpdateDialog(TransactionResult result)
    {
        // Setting the exception flag stops every later transaction once an update is demanded.
        m_exceptionOccurred = true;
        UpdateDialog popup = DialogManager.instance.DisplayDialog<UpdateDialog>();
        popup.Populate(result.updateUrl);

		MonoBehaviourSingleton<UltraLoadManager>.instance.DestroyLoaderWidget();
        
    }
}
