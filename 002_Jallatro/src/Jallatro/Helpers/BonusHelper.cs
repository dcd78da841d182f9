/*
 * Combines, applies and formats named bonuses whose arithmetic is set per bonus type by the bonus
 * config: Add sums integers, Bool ORs flags, and Multiply, also the default, treats values as
 * fractional increases. A bonus type may begin with a configured prefix, in which case the prefix
 * alone picks the application type and drives localization, so one config entry covers a family of
 * keyed bonuses. GetActiveBonuses merges the bonus dictionaries from the building research, guild
 * research, guild, VIP and ad helpers, and ApplyActiveBonus runs a value through that merged set.
 * The display methods turn bonus values into localized, colored text lines.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Config;

namespace Jallatro.Helpers
{
    /// <summary>
    /// Provides helper methods for dealing with bonuses.
    /// </summary>
    public class BonusHelper
    {
        public BonusHelper()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        private static readonly BonusHelper m_instance = new BonusHelper();
        public static BonusHelper instance
        {
            get { return m_instance; }
        }

        public BonusConfig GetConfig()
        {
            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<BonusConfig>("config", "bonus");
        }

        public BonusApplicationType GetBonusApplicationType(string bonusType)
        {
            // Multiply is used when the config, its table or the key is missing.
            BonusApplicationType applicationBonusType = BonusApplicationType.Multiply;

            BonusConfig config = GetConfig();
            if (config != null && config.applicationBonusTypes != null)
            {
                string prefix = GetBonusTypePrefix(bonusType);
                // Prefixed types look up the prefix, so every type sharing that prefix shares one
                // application type.
                string bonusTypeName = (!string.IsNullOrEmpty(prefix) ? prefix : bonusType);

                if (config.applicationBonusTypes.ContainsKey(bonusTypeName))
                {
                    applicationBonusType = config.applicationBonusTypes[bonusTypeName];
                }
            }

            return applicationBonusType;
        }

        public string GetBonusTypePrefix(string bonusType)
        {
            string prefix = null;

            BonusConfig config = GetConfig();
            if (config != null && config.prefixedBonusTypes != null)
            {
                foreach (string prefixedType in config.prefixedBonusTypes)
                {
                    // A match means bonusType starts with the configured prefix. The first match
                    // in config order wins, so if one prefix begins another, whichever is listed
                    // first is returned.
                    if (bonusType.IndexOf(prefixedType) == 0)
                    {
                        prefix = prefixedType;
                        break;
                    }
                }
            }

            return prefix;
        }

        public bool IsPrefixedBonusType(string bonusType)
        {
            return !string.IsNullOrEmpty(GetBonusTypePrefix(bonusType));
        }

        public object CombineBonus(string bonusType, object bonusValue1, object bonusValue2)
        {
            object newValue = null;

            BonusApplicationType applicationBonusType = GetBonusApplicationType(bonusType);
            switch (applicationBonusType)
            {
                case BonusApplicationType.Add:
                    // Add combines as integers; Convert.ToInt32 rounds fractional values to the
                    // nearest integer, with ties going to the even one.
                    newValue = Convert.ToInt32(bonusValue1) + Convert.ToInt32(bonusValue2);
                    break;
                case BonusApplicationType.Bool:
                    newValue = (Convert.ToBoolean(bonusValue1) || Convert.ToBoolean(bonusValue2));
                    break;
                case BonusApplicationType.Multiply:
                default:
                    // Multiply bonuses are fractions and combine by adding them: 0.1 and 0.05 give
                    // 0.15 as a float.
                    newValue = Convert.ToSingle(bonusValue1) + Convert.ToSingle(bonusValue2);
                    break;
            }

            return newValue;
        }

        public Dictionary<string, object> CombineBonuses(Dictionary<string, object> bonuses1, Dictionary<string, object> bonuses2)
        {
            Dictionary<string, object> bonuses = new Dictionary<string, object>();
            // Keys in both inputs are combined with CombineBonus, and keys in only one are copied
            // as they are. At least one input must be non-null, since the last branch copies
            // bonuses2 directly.
            if (bonuses1 != null && bonuses2 != null)
            {
                foreach (KeyValuePair<string, object> pair in bonuses1)
                {
                    string bonusType = pair.Key;
                    object bonusValue2 = null;
                    if (bonuses2.TryGetValue(bonusType, out bonusValue2))
                    {
                        bonuses.Add(bonusType, CombineBonus(bonusType, pair.Value, bonusValue2));
                    }
                    else
                    {
                        bonuses.Add(bonusType, pair.Value);
                    }
                }

                foreach (KeyValuePair<string, object> pair in bonuses2)
                {
                    if (!bonuses.ContainsKey(pair.Key))
                    {
                        bonuses.Add(pair.Key, pair.Value);
                    }
                }
            }
            else if (bonuses1 != null)
            {
                bonuses = new Dictionary<string, object>(bonuses1);
            }
            else
            {
                bonuses = new Dictionary<string, object>(bonuses2);
            }

            return bonuses;
        }

        public Dictionary<string, object> GetActiveBonuses()
        {
            // globally apply these bonuses on top of any battle specific bonuses applied.
            Dictionary<string, object> bonuses = new Dictionary<string, object>();
            // Starting from an empty dictionary means each step combines both sides, unless a
            // helper returns null, in which case the running total is copied unchanged.
            bonuses = CombineBonuses(bonuses, BuildingResearchHelper.instance.GetActiveBonuses());
            bonuses = CombineBonuses(bonuses, GuildResearchHelper.instance.GetActiveBonuses());
            bonuses = CombineBonuses(bonuses, GuildHelper.instance.GetActiveBonuses());
            bonuses = CombineBonuses(bonuses, VIPHelper.instance.GetActiveBonuses());
            bonuses = CombineBonuses(bonuses, AdHelper.instance.GetActiveBonuses());
            return bonuses;
        }

        public object GetActiveBonusValue(string bonusType)
        {
            object value = null;

            Dictionary<string, object> bonuses = GetActiveBonuses();
            if (bonuses != null)
            {
                // Stays null when the type is not active.
                bonuses.TryGetValue(bonusType, out value);
            }

            return value;
        }

        public object Apply(string bonusType, object bonusValue, object value)
        {
            object newValue = value;

            BonusApplicationType applicationBonusType = GetBonusApplicationType(bonusType);
            switch (applicationBonusType)
            {
                case BonusApplicationType.Add:
                    // Float and double values keep their type: the bonus is added as a double and
                    // converted back, so 2.5f plus 1 gives 3.5f; other values become an int sum.
                    if (value is float || value is double)
                    {
                        newValue = Convert.ChangeType(Convert.ToDouble(value) + Convert.ToInt32(bonusValue), value.GetType(), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        newValue = Convert.ToInt32(value) + Convert.ToInt32(bonusValue);
                    }
                    break;
                case BonusApplicationType.Bool:
                    newValue = (Convert.ToBoolean(value) || Convert.ToBoolean(bonusValue));
                    break;
                case BonusApplicationType.Multiply:
                default:
                    float bonus = Convert.ToSingle(bonusValue);
                    // Only positive bonuses on positive values change anything; otherwise the
                    // original value is returned unchanged.
                    if (bonus > 0)
                    {
                        float originalValue = Convert.ToSingle(value);
                        if (originalValue > 0)
                        {
                            // Rounds up after scaling: a value of 10 with bonus 0.25 gives 12.5,
                            // then 13. Integer inputs are converted back to int, while float or
                            // double inputs keep the float from Mathf.Ceil.
                            newValue = Mathf.Ceil(originalValue + (originalValue * bonus));

                            if (!(value is float) && !(value is double))
                            {
                                newValue = Convert.ToInt32(newValue);
                            }
                        }
                    }
                    break;
            }

            return newValue;
        }

        public object ApplyBonus(Dictionary<string, object> bonuses, string bonusType, object value)
        {
            object newValue = value;

            if (bonuses != null)
            {
                object bonusValue = null;
                // Missing types and null bonus values leave the value as it is.
                if (bonuses.TryGetValue(bonusType, out bonusValue) && bonusValue != null)
                {
                    newValue = Apply(bonusType, bonusValue, value);
                }
            }

            return newValue;
        }

        public Dictionary<string, T> ApplyBonusToDictionary<T>(Dictionary<string, object> bonuses, string bonusType, Dictionary<string, T> dict)
        {
            Dictionary<string, T> newDict = new Dictionary<string, T>();

            if (dict != null)
            {
                foreach (string key in dict.Keys)
                {
                    T value = dict[key];
                    // The result is cast back to T, so Apply must return a boxed value of T's type
                    // for each entry.
                    newDict[key] = (T)ApplyBonus(bonuses, bonusType, value);
                }
            }

            return newDict;
        }

        public Dictionary<string, T> ApplyPrefixedBonusToDictionary<T>(Dictionary<string, object> bonuses, string bonusTypePrefix, Dictionary<string, T> dict)
        {
            Dictionary<string, T> newDict = new Dictionary<string, T>();

            if (dict != null)
            {
                foreach (string key in dict.Keys)
                {
                    T value = dict[key];
                    // Each entry gets its own bonus type: the prefix followed by its key.
                    string bonusType = bonusTypePrefix + key;
                    newDict[key] = (T)ApplyBonus(bonuses, bonusType, value);
                }
            }

            return newDict;
        }

        public object ApplyActiveBonus(string bonusType, object value)
        {
            // Recomputes the merged active bonuses on every call.
            Dictionary<string, object> bonuses = GetActiveBonuses();
            return ApplyBonus(bonuses, bonusType, value);
        }

        public string GetDisplayValue(string bonusType, object bonusValue)
        {
            string displayValue = string.Empty;

            BonusApplicationType applicationBonusType = GetBonusApplicationType(bonusType);
            switch (applicationBonusType)
            {
                case BonusApplicationType.Add:
                    displayValue = "+" + Convert.ToInt32(bonusValue);
                    break;
                case BonusApplicationType.Bool:
                    string displayKey = Convert.ToBoolean(bonusValue) ? "Yes" : "No";
                    displayValue = LocalizationHelper.Instance.GetText(displayKey);
                    break;
                case BonusApplicationType.Multiply:
                default:
                    // Formats as a one-decimal percent, then removes the space and a trailing .0:
                    // 0.15 gives 15% and 0.125 gives 12.5%.
                    displayValue = Convert.ToSingle(bonusValue).ToString("P1", CultureInfo.InvariantCulture).Replace(" ", string.Empty).Replace(".0%", "%");
                    break;
            }

            return displayValue;
        }

        public string LocalizeBonusType(string bonusType)
        {
            string bonusString = string.Empty;

            // An exact BonusName_ entry for the full type wins over the prefix template.
            if (LocalizationHelper.Instance.HasPrefixedText(bonusType, "BonusName_"))
            {
                bonusString = LocalizationHelper.Instance.GetPrefixedText(bonusType, "BonusName_");
            }
            else
            {
                string prefix = GetBonusTypePrefix(bonusType);
                if (!string.IsNullOrEmpty(prefix))
                {
                    // The suffix is the type with the prefix text removed; it is passed to the
                    // prefix's localized text as the bonusTypeSuffix replacement.
                    string suffix = bonusType.Replace(prefix, string.Empty);
                    Dictionary<string, string> replacements = new Dictionary<string, string>() { { "bonusTypeSuffix", suffix } };
                    bonusString = LocalizationHelper.Instance.GetPrefixedText(prefix, "BonusName_", replacements);
                }
                else
                {
                    bonusString = LocalizationHelper.Instance.GetPrefixedText(bonusType, "BonusName_");
                }
            }

            return bonusString;
        }

        public string LocalizeBonus(string bonusType, object value)
        {
            // Renders the value in green rich-text color after the localized name.
            string displayString = LocalizeBonusType(bonusType) + ": <color='#00FF00'>" + GetDisplayValue(bonusType, value) + "</color>";
            return displayString;
        }

        public string LocalizeBonuses(Dictionary<string, object> bonuses)
        {
            List<string> bonusDisplayStrings = new List<string>();
            if (bonuses != null)
            {
                foreach (KeyValuePair<string, object> pair in bonuses)
                {
                    bonusDisplayStrings.Add(LocalizeBonus(pair.Key, pair.Value));
                }
            }

            // One line per bonus, in dictionary order; null or empty input gives an empty string.
            string displayString = String.Join("\n", bonusDisplayStrings.ToArray());
            return displayString;
        }

        public bool AreRequiredManagersInitialized()
        {
            // True only when both the user and guild managers report they are initialized.
            return MonoBehaviourSingleton<UserManager>.instance.initialized && MonoBehaviourSingleton<GuildManager>.instance.initialized;
        }
    }
}
