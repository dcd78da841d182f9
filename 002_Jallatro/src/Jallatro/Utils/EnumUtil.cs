/*
 * Generic enum helpers: one lists every value of an enum, and one parses a name, falling back to
 * the default with a logged warning. Also holds a marker attribute for bitmask multiselect fields
 * in the inspector.
 */
using System;
using System.Collections.Generic;

namespace Jallatro.Utils
{
    public class EnumUtil
    {
        public EnumUtil()
        {

        }

        public static IEnumerable<T> GetValues<T>()
        {
            // T must be an enum type, or Enum.GetValues throws.
            return (T[])Enum.GetValues(typeof(T));
        }

        public static T Parse<T>(string value)
        {
            T val;
            val = default(T);
            // Null or empty input returns default(T), the enum's zero value, without any warning.
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    // Parsing is case-sensitive, and numeric text such as "7" parses even without
                    // a matching member.
                    val = (T)Enum.Parse(typeof(T), value);
                }
                catch (ArgumentException)
                {
                    UnityEngine.Debug.LogWarning(value + " is not a member of the " + typeof(T).ToString() + " enumerator.");
                }
            }

            return val;
        }
    }

    /// <summary>
    /// Type attribute for an enum that will use bitmask multiselect in the inspector
    /// </summary>
    public class EnumMaskField : UnityEngine.PropertyAttribute
    {
        public EnumMaskField() { }
    }
}
