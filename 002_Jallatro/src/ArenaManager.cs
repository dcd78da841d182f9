/*
 * Sends the wave object ids that ArenaHelper holds for one arena context to the backend as a
 * "SaveArenaWaves" transaction. The context is sent as its string form, and no result callback is
 * given, so the outcome is not observed here.
 */
using System.Collections.Generic;
using Parse;
using UnityEngine;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;

public class ArenaManager : MonoBehaviourSingleton<ArenaManager>
{
    public void SaveArenaWaves (ArenaContext context)
    {
        Dictionary<string, object> payloadData = new Dictionary<string, object> 
        {
            { "context", context.ToString() },
            { "waves", ArenaHelper.instance.GetWaveObjectIds(context) }
        };

        Transaction transaction = new Transaction("SaveArenaWaves", payloadData, null);
        TransactionManager.instance.AddTransaction(transaction);
    }
}
