/*
 * A plain serializable holder of five integer energy settings, with no logic of its own.
 */
using System;

namespace Jallatro.Data.Config
{
    [Serializable]
    public class EnergyConfig
    {
        public int baseValue;
        public int incrementValue;
        public int levelsPerIncrement;
        public int rechargePeriod;
        public int refillCost;
    }
}
