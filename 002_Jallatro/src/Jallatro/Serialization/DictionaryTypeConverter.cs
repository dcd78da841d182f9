/*
 * Converts between a typed Dictionary<T1, T2> and the loose string-keyed Dictionary<string,
 * object> form, accepting either that form or a Json.NET JObject as input. Incoming entries have
 * each key and value passed through Convert.ChangeType into T1 and T2, and outgoing entries get
 * each key's ToString() and each value as an object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Jallatro.Utils;

namespace Jallatro.Serialization
{
	public class DictionaryTypeConverter<T1, T2> : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            return sourceType == typeof(Dictionary<string, object>) || sourceType == typeof(JObject);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
            return destinationType == typeof(Dictionary<string, object>);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
            // Stays null when the input is neither a JObject nor a Dictionary<string, object>, so
            // such input yields null.
            Dictionary<T1, T2> result = null;

            if (value is JObject)
            {
                result = JSONUtil.ConvertJObject<T1, T2>(value as JObject);
            }
            else
            {
                Dictionary<string, object> dictionary = value as Dictionary<string, object>;
                if (dictionary != null)
                {
                    result = new Dictionary<T1, T2>();
                    foreach (KeyValuePair<string, object> kv in dictionary)
                    {
                        // Keys always arrive as strings, so T1 must be convertible from string by
                        // Convert.ChangeType; for example "5" becomes 5 when T1 is int. If two
                        // keys convert to the same T1, the later one overwrites the earlier
                        // through the indexer.
                        T1 key = (T1)Convert.ChangeType(kv.Key, typeof(T1));
						T2 convertedValue = (T2)Convert.ChangeType(kv.Value, typeof(T2));
                        result[key] = convertedValue;
                    }
                }
            }

            return result;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
            if (destinationType == typeof(Dictionary<string, object>))
            {
                Dictionary<T1, T2> dictionary = value as Dictionary<T1, T2>;
                Dictionary<string, object> newDictionary = new Dictionary<string, object>();
                foreach (KeyValuePair<T1, T2> kv in dictionary)
                {
					// Keys are flattened with ToString, so an int key 5 becomes "5", the same text
					// ConvertFrom parses back.
					string key = kv.Key.ToString();
					object convertedValue = (T2)Convert.ChangeType(kv.Value, typeof(object));
                    newDictionary[key] = convertedValue;
                }
                return newDictionary;
            }
            return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
