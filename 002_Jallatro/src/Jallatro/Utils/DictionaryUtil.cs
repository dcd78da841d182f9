/*
 * Reads a value from a loosely typed string-keyed dictionary and converts it to the requested
 * kind. On a null dictionary, a missing key, a null value or a failed parse it logs a warning and
 * returns null instead of throwing. Conversions go through the value's ToString, so stored strings
 * and boxed numbers both work.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Utils
{
    /// <summary>
    /// Utility functions for managing Dictionaries
    /// </summary>
    public static class DictionaryUtil
    {
        public enum ValueType { OBJECT, BOOL, INT, STRING, DATE }

        /// <summary>Get a value from the fiven dictionary as a certain type</summary>
        public static System.Object GetDictionaryValue(Dictionary<string, object> dict, string key, ValueType type)
        {
            // Null is the only failure result, so callers unboxing to bool or int must test for
            // null first, or the cast throws.
            System.Object value = null;

            // check for invalid dictionary
            if (dict == null)
            {
                _warn("Dictionary is empty.");
                return value;
            }

            // look for key
            System.Object raw = null;
            if (!dict.TryGetValue(key, out raw))
            {
                _warn("Dictionary value is missing: " + key);
                return value;
            }

            // check for null raw value
            if (raw == null)
            {
                _warn("Dictionary value is NULL: " + key);
                return value;
            }

            // get value per type
            switch (type)
            {
                case ValueType.OBJECT:
                    value = raw;
                    break;
                case ValueType.BOOL:
                    string boolString = raw.ToString();
                    bool bool_value = false;
                    // bool.TryParse accepts "true" or "false" in any letter case, so "TRUE" parses
                    // but "1" fails and yields null.
                    if (bool.TryParse(boolString, out bool_value))
                    {
                        value = bool_value;
                    }
                    else
                    {
                        _warn("Unable to parse bool value: " + boolString);
                    }
                    break;
                case ValueType.INT:
                    string intString = raw.ToString();
                    int int_value = 0;
                    // Decimal text or values beyond the int range fail, e.g. "3.5" or "3000000000"
                    // give null.
                    if (Int32.TryParse(intString, out int_value))
                    {
                        value = int_value;
                    }
                    else
                    {
                        _warn("Unable to parse int value: " + intString);
                    }
                    break;
                case ValueType.STRING:
                    value = raw.ToString();
                    break;
                case ValueType.DATE:
                    // A stored DateTime is written in round-trip "o" format before parsing; any
                    // other value is parsed from its ToString text under the current culture.
                    string dateString = raw is DateTime ? ((DateTime)raw).ToString("o") : raw.ToString();
                    DateTime date_value;
                    if (DateTime.TryParse(dateString, out date_value))
                    {
                        // The boxed result is whatever TimeUtil.ToUnixTimestamp returns for the
                        // parsed date.
                        value = TimeUtil.ToUnixTimestamp(date_value);
                    }
                    else
                    {
                        _warn("Unable to parse date value: " + dateString);
                    }

                    break;
                // None of the five declared members reaches this branch; only an out-of-range cast
                // value does.
                default:
                    _warn("Unsupported value type: " + type);
                    break;
            }

            return value;
        }

        private static void _warn(string message)
        {
            Debug.LogWarning("DictionaryUtil WARN: " + message);
        }
    }
}
