/*
 * Decides school matchups from the experiential items config. Two maps drive everything:
 * schoolAttackBonus maps an attacking school to the school it gets the damage multiplier against,
 * and schoolResists maps a defending school to the school it resists. The Has* checks test those
 * maps, and the multiplier getters turn a hit into a configured value. The remaining methods read
 * item schools through ItemUtil to test membership, count, intersect or compare them. Each call
 * fetches the config again through ExperientialItemUtil.GetConfig.
 */
using Jallatro.Data.Config;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Jallatro.Utils
{
    public class SchoolUtil
    {
        public const string ARCANE = "Arcane";
        public const string LIGHT = "Light";
        public const string DARK = "Dark";
        public const string FIRE = "Fire";
        public const string ICE = "Ice";

        /// <summary>
        /// None of the matchup methods here check this flag themselves.
        /// </summary>
        public static bool AreSchoolsEnabled()
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            return config.schoolsEnabled;
        }

        /// <summary>
        /// Example: if the attack-bonus map sends Fire to Ice, attacker Fire against defenders
        /// {Ice, Dark} gets schoolBaseDamageMultiplier, and against {Dark} it gets 1.
        /// </summary>
        public static float GetBaseDamageMultiplier(string attackerSchool, string[] defenderSchools)
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (HasAttackBonus(attackerSchool, defenderSchools))
            {
                return config.schoolBaseDamageMultiplier;
            }

            return 1;
        }

        /// <summary>
        /// Unlike the damage multiplier, the value with no resistance is 0, not 1.
        /// </summary>
        public static float GetBaseResistanceMultiplier(string defenderSchool, string[] attackerSchools)
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            if (HasResistance(defenderSchool, attackerSchools))
            {
                return config.schoolBaseResistanceMultiplier;
            }

            return 0;
        }

        public static bool HasResistance(string defenderSchool, string[] attackerSchools)
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            foreach (string attackerSchool in attackerSchools)
            {
                // The defender school needs an entry whose single target equals one of the
                // attacking schools; a missing key never matches.
                if (config.schoolResists.ContainsKey(defenderSchool) && config.schoolResists[defenderSchool] == attackerSchool)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasAttackBonus(string attackerSchool, string[] defenderSchools)
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            foreach (string defenderSchool in defenderSchools)
            {
                if (config.schoolAttackBonus.ContainsKey(attackerSchool) && config.schoolAttackBonus[attackerSchool] == defenderSchool)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both objects need a UnitStats component, whose model name selects the item schools.
        /// Returns true if any attacking school has an attack bonus against a defending school. The
        /// second loop also returns true if any attacking school resists a defending school.
        /// </summary>
        public static bool HasBonusesAgainst(GameObject attacker, GameObject defender)
        {
            UnitStats attackerStats = attacker.GetComponent<UnitStats>();
            UnitStats defenderStats = defender.GetComponent<UnitStats>();

            // Get attacking schools
            string[] attackingSchools = ItemUtil.GetItemSchools(attackerStats.model.name);
            string[] defendingSchools = ItemUtil.GetItemSchools(defenderStats.model.name);

            // Determine if any of the attacking schools have bonus attacks or resistances against the defending schools
            foreach (string school in attackingSchools)
            {
                if (HasAttackBonus(school, defendingSchools))
                {
                    return true;
                }
            }

            foreach (string school in attackingSchools)
            {
                if (HasResistance(school, defendingSchools))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the school this one has an attack bonus against, then the school it resists.
        /// The same school can appear twice, and an unknown school gives an empty array.
        /// </summary>
        public static string[] GetSchoolsStrongAgainst(string school)
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            List<string> schools = new List<string>();
            foreach (string s in config.schoolAttackBonus.Keys)
            {
                if (school == s)
                {
                    schools.Add(config.schoolAttackBonus[s]);
                }
            }

            foreach (string s in config.schoolResists.Keys)
            {
                if (school == s)
                {
                    schools.Add(config.schoolResists[s]);
                }
            }

            return schools.ToArray();
        }

        /// <summary>
        /// Reverse lookup of every school whose attack-bonus target or resisted school is this one,
        /// possibly with repeats.
        /// </summary>
        public static string[] GetSchoolsWeakAgainst(string school)
        {
            ExperientialItemsConfig config = ExperientialItemUtil.GetConfig();
            List<string> schools = new List<string>();
            foreach (string s in config.schoolAttackBonus.Keys)
            {
                if (school == config.schoolAttackBonus[s])
                {
                    schools.Add(s);
                }
            }

            foreach (string s in config.schoolResists.Keys)
            {
                if (school == config.schoolResists[s])
                {
                    schools.Add(s);
                }
            }

            return schools.ToArray();
        }

        /// <summary>
        /// False when the item has no config or no schools.
        /// </summary>
        public static bool IsInSchool(string checkSchool, string itemName)
        {
            bool inSchool = false;
            ItemConfig item = ItemUtil.GetItemConfig(itemName);
            if (item != null)
            {
                string[] schools = ItemUtil.GetItemSchools(itemName);
                if (schools != null)
                {
                    foreach (string school in schools)
                    {
                        if (school == checkSchool)
                        {
                            inSchool = true;
                            break;
                        }
                    }
                }
            }

            return inSchool;
        }

        /// <summary>
        /// 0 when the item has no config or no schools; otherwise the length of its school list.
        /// </summary>
        public static int TotalSchools(string itemName)
        {
            int total = 0;
            ItemConfig item = ItemUtil.GetItemConfig(itemName);
            if (item != null)
            {
                string[] schools = ItemUtil.GetItemSchools(itemName);
                if (schools != null)
                {
                    total = schools.Length;
                }
            }

            return total;
        }

        /// <summary>
        /// Items without config or schools are skipped rather than emptying the result. Example:
        /// {Fire, Ice} and {Ice, Dark} give {Ice}, and Intersect drops repeats once a second item
        /// is seen. Returns null when no item had schools.
        /// </summary>
        public static string[] GetCommonSchools(string[] itemNames)
        {
            IEnumerable<string> commonSchools = null;
            foreach (string itemName in itemNames)
            {
                ItemConfig item = ItemUtil.GetItemConfig(itemName);
                if (item != null)
                {
                    string[] schools = ItemUtil.GetItemSchools(itemName);
                    if (schools != null)
                    {
                        if (commonSchools == null)
                        {
                            commonSchools = schools;
                        }
                        else
                        {
                            // Intersect is lazy, so the chain is evaluated once at ToArray below.
                            commonSchools = commonSchools.Intersect(schools);
                        }
                    }
                }
            }

            string[] result = null;
            if (commonSchools != null)
            {
                result = commonSchools.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Counts how often each school occurs across items, without checking item config, so an
        /// item listed twice counts twice. Example: {Fire, Ice} and {Ice} give Fire 1 and Ice 2.
        /// </summary>
        public static Dictionary<string, int> GetSchoolCount(string[] itemNames)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (string itemName in itemNames)
            {
                string[] schools = ItemUtil.GetItemSchools(itemName);
                if (schools != null)
                {
                    foreach (string school in schools)
                    {
                        if (counts.ContainsKey(school))
                        {
                            counts[school]++;
                        }
                        else
                        {
                            counts.Add(school, 1);
                        }
                    }
                }
            }

            return counts;
        }
    }
}
