/*
 * Battle status bits with no zero member; for example, Victory combined with BattleEnded is 3.
 */
using System;
using UnityEngine;

namespace Jallatro.Constants
{
    /// <summary>
    /// Used to keep track of the battle status.
    /// </summary>
    [Flags]
    public enum BattleStatus
    {
        Victory = 1,
        BattleEnded = 2,
        BattleTimeUp = 4,
        Surrender = 8
    }
}
