/*
 * Keeps one lazily created, shared cache of allied mercenaries. Refresh clears the cached data and
 * queues a GetBattleAllies server transaction. When the result callback runs, it sets hasLoaded
 * and merges every dictionary in the returned list into a single mercenaries map. Callers should
 * check hasLoaded first, because mercenaries stays null while a request is pending.
 */
using System.Collections.Generic;
using Jallatro.Data.Transactions;

public class PVEMercenariesCache
{
	private static PVEMercenariesCache m_instance = null;
	public static PVEMercenariesCache instance 
	{
        get
        {
			if (m_instance == null)
			{
				m_instance = new PVEMercenariesCache();
			}
            return m_instance;
        }
    }

    public bool hasLoaded = false;
    public Dictionary<string,object> mercenaries;

    public void Refresh() {
        hasLoaded = false;
        mercenaries = null;
        RequestMercs();
    }

	private void OnGetBattleAlliesResult(TransactionResult result)
	{
        hasLoaded = true;
        mercenaries = new Dictionary<string,object>();
		List<object> data = result.data as List<object>;
        foreach (object mercs in data) {
            Dictionary<string, object> dictMercs = mercs as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> pair in dictMercs) {
                // Entries are merged by key, so a later dictionary overwrites an earlier entry
                // with the same key.
                mercenaries[pair.Key] = pair.Value;
            }
        }
	}

	private void RequestMercs()
    {   
		MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction( 
                new Transaction( 
                    "GetBattleAllies",
                    null,
                    new Transaction.TransactionResultDelegate( OnGetBattleAlliesResult )
                    )
        );
    }
}
