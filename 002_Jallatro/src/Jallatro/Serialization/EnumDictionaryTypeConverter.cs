/*
 * Converts between a Dictionary keyed by the enum T1 and the string-keyed Dictionary<string,
 * object> form, and hands other types to the base TypeConverter. Reading walks every value of T1
 * from EnumUtil.GetValues and takes only the entries whose key equals that value's name, so
 * unknown names in the input are ignored and absent names stay out of the result. Writing turns
 * each enum key into its name with ToString.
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
	public class EnumDictionaryTypeConverter<T1, T2> : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            if (sourceType == typeof(Dictionary<string, object>) || sourceType == typeof(JObject))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
            if (destinationType == typeof(Dictionary<string, object>))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{            
            Dictionary<T1, T2> result = new Dictionary<T1, T2>();
            // A JObject is first turned into a Dictionary<string, object> with Json.NET's
            // ToObject, so both input shapes go through the same lookup below.
            var dicObject = value is JObject ? ((JObject)value).ToObject<Dictionary<string, object>>() : (Dictionary<string, object>)value;
            if (dicObject is Dictionary<string, object>)
            {
                // Example: with T1 having members A and B and input {"A": 3, "C": 7}, only A is
                // found, so the result is {A: 3} and "C" is dropped.
                foreach (T1 key in EnumUtil.GetValues<T1>())
                {
                    if (dicObject.ContainsKey(key.ToString()))
                    {
                        T2 convertedValue = (T2)Convert.ChangeType(dicObject[key.ToString()], typeof(T2));
                        result[key] = convertedValue;
                    }
                }
                return result;
            }
            
            return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
            if (destinationType == typeof(Dictionary<string, object>))
            {
                Dictionary<T1, T2> dictionary = value as Dictionary<T1, T2>;
                Dictionary<string, object> newDictionary = new Dictionary<string, object>();
                foreach (KeyValuePair<T1, T2> kv in dictionary)
                {
					// ToString on an enum value gives its name, which is the same string
					// ConvertFrom matches against.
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
