/*
 * Battle option bits 1 to 8 with no zero member; for example, Mock with Arena is 5.
 */
using System;

namespace Jallatro.Constants
{
    [Flags]
    public enum BattleSettings
    {
        Mock = 1,
        NoTimeLimit = 2,
        Arena = 4,
        Brawl = 8
    }
}
