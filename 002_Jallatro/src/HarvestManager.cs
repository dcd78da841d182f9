/*
 * Collects harvest transactions and hands them to the transaction manager in one send once
 * harvesting pauses. AddTransaction queues each transaction and restarts a timer. Update polls
 * that timer, and 1.5 seconds of real time after the last add, FlushQueue sends a lone transaction
 * as it is or wraps several into one batch. HarvestAll separately walks every harvestable grid
 * item on a coroutine, calling Harvest on each.
 */
using UnityEngine;
using Jallatro.Data.Transactions;
using Jallatro.Utils;

public class HarvestManager : MonoBehaviourSingleton<HarvestManager>
{
	//constants
	private const float UPDATE_DELAY = 1.5f; //some delay above and beyond the delay set for transaction flush delay

	//public properties
	public bool isHarvestingAll { get { return m_isHarvestingAll; } }

	//private properties
	private float m_lastHarvestTime = 0f;
	/// <summary>
	/// Stays true for the whole coroutine, including its waits, so a second HarvestAll call during
	/// a pass is ignored rather than starting an overlapping one.
	/// </summary>
	private bool m_isHarvestingAll = false;
	private System.Collections.Generic.List<Transaction> m_transactionQueue = new System.Collections.Generic.List<Transaction>();

	//Awake is called when the script instance is being loaded.
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	//Update is called every frame, if the MonoBehaviour is enabled.
	protected void Update()
	{
		// Zero means nothing is waiting to flush. Each add pushes the deadline back, so adds at
		// 10.0 and 11.0 flush once, on the first frame after 12.5.
		if (m_lastHarvestTime > 0)
		{
			float time = Time.realtimeSinceStartup;
			
			if (time > m_lastHarvestTime + UPDATE_DELAY)
			{
				// Cleared before flushing so the same queue is not flushed again on the next
				// frame.
				m_lastHarvestTime = 0;
				FlushQueue();
			}
		}
	}

	//this function will go through the active items and harvest them all
	public void HarvestAll(HarvestableObjectBehaviour ignoreHarvestable = null)
	{
		if (!m_isHarvestingAll)
		{
			StartCoroutine(DoHarvestAll(ignoreHarvestable));
		}
	}

	//this coroutine will go through the active items and harvest them all
	private System.Collections.IEnumerator DoHarvestAll(HarvestableObjectBehaviour ignoreHarvestable = null)
	{
		if (!m_isHarvestingAll)
		{
			m_isHarvestingAll = true;
			
			if (GridSystemManager.instance != null)
			{
				System.Collections.Generic.List<HarvestableObjectBehaviour> harvestList = GameObjectUtil.GetComponents<HarvestableObjectBehaviour>(GridSystemManager.instance.items, false);
				foreach (HarvestableObjectBehaviour currHarvestObj in harvestList)
				{
					if (currHarvestObj != null && currHarvestObj != ignoreHarvestable)
					{
						currHarvestObj.Harvest();
						// Spaces harvests 0.1 seconds apart. Null and ignored items are skipped
						// without a wait.
						yield return new WaitForSeconds(0.1f);
					}
				}
				// Counted once per completed pass, and only when the grid manager exists.
				Jallatro.Helpers.ObjectiveHelper.instance.IncrementTriggerObjectives("HarvestAll");
			}

			m_isHarvestingAll = false;
		}
	}

	//the function adds the harvest transaction, most likely from a micro/action harvestable transaction, will trigger a transaction update internally
	public void AddTransaction(Jallatro.Data.Transactions.ItemTransaction transaction)
	{
		if (transaction != null)
		{
			m_transactionQueue.Add(transaction);
			m_lastHarvestTime = Time.realtimeSinceStartup;
			//the queue will be flushed asynch and a transaction will be checked for no matter what at the end of the delay
		}
	}

	//returns any harvest transactions that are in the queue to the transaction manager
	private void FlushQueue()
	{
		if (m_transactionQueue.Count > 0)
		{
			// A single transaction is sent unwrapped, but with the same before-success metadata
			// validation that a batch gets.
			if (m_transactionQueue.Count == 1)
			{
				Transaction harvTransaction = m_transactionQueue[0];
				if (harvTransaction != null)
				{
					harvTransaction.metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess;
					TransactionManager.instance.AddTransaction(harvTransaction);
				}
			}
			else
			{
				Jallatro.Data.Transactions.Transaction transaction = new BatchTransaction("BatchHarvest", m_transactionQueue) { gateLatestContent = true, forceRestartOnUpdate = true, metadataValidationType = Transaction.MetadataValidationType.BeforeSuccess };
				TransactionManager.instance.AddTransaction(transaction);
			}

			// A fresh list is assigned rather than clearing the old one, so this class never
			// changes the list after handing it to the BatchTransaction.
			m_transactionQueue = new System.Collections.Generic.List<Transaction>();
		}
	}
}
