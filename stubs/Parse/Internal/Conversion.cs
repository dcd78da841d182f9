// Stand-in for the Parse SDK's internal value handling: values in decoded-JSON form (long, double, bool,
// string, DateTime, List<object>, Dictionary<string, object>, ParseObject) and their conversion to the type a caller asks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Parse.Internal
{
    /// <summary>
    /// Converts values between the decoded-JSON form and the type a caller asks for. To tries, in
    /// order, null, a value already of the type, enums, IConvertible, generic dictionaries and
    /// lists, and arrays. It converts each element with the same rules, and last falls back to a
    /// Newtonsoft round trip. Normalize goes the other way: integers become long, float and decimal
    /// become double, chars become strings, maps become string-keyed dictionaries, sequences become
    /// lists, and ParseObjects become decoded copies.
    /// </summary>
    internal static class Conversion
    {
        internal static T To<T>(object value) { return (T)To(value, typeof(T)); }

        internal static object To(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            if (target.IsGenericType && !(value is string))
            {
                Type[] args = target.GetGenericArguments();
                if (args.Length == 2 && value is IDictionary)
                {
                    Type dictType = typeof(Dictionary<,>).MakeGenericType(args);
                    if (target.IsAssignableFrom(dictType))
                    {
                        IDictionary dict = (IDictionary)Activator.CreateInstance(dictType);
                        foreach (DictionaryEntry e in (IDictionary)value) dict[To(e.Key, args[0])] = To(e.Value, args[1]);
                        return dict;
                    }
                }
                if (args.Length == 1 && value is IEnumerable)
                {
                    Type listType = typeof(List<>).MakeGenericType(args);
                    if (target.IsAssignableFrom(listType))
                    {
                        IList list = (IList)Activator.CreateInstance(listType);
                        foreach (object item in (IEnumerable)value) list.Add(To(item, args[0]));
                        return list;
                    }
                }
            }
            if (target.IsArray && value is IEnumerable && !(value is string))
            {
                List<object> items = new List<object>();
                foreach (object item in (IEnumerable)value) items.Add(item);
                Array array = Array.CreateInstance(target.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(To(items[i], target.GetElementType()), i);
                return array;
            }
            return JToken.FromObject(value).ToObject(type);
        }

        /// <summary>The value as the client decodes it from the server's JSON; ParseObjects are copied.</summary>
        internal static object Normalize(object value)
        {
            if (value == null || value is string || value is bool || value is DateTime) return value;
            ParseObject parseObject = value as ParseObject;
            if (parseObject != null) return parseObject.CopyDecoded();
            JValue jValue = value as JValue;
            if (jValue != null) return Normalize(jValue.Value);
            JObject jObject = value as JObject;
            if (jObject != null)
            {
                Dictionary<string, object> fromJson = new Dictionary<string, object>();
                foreach (JProperty property in jObject.Properties()) fromJson[property.Name] = Normalize(property.Value);
                return fromJson;
            }
            if (value is IConvertible)
            {
                TypeCode code = Convert.GetTypeCode(value);
                if (code == TypeCode.Char) return value.ToString();
                if (code >= TypeCode.SByte && code <= TypeCode.UInt64) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                if (code == TypeCode.Single) return double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (code == TypeCode.Double || code == TypeCode.Decimal) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (DictionaryEntry e in dictionary) result[Convert.ToString(e.Key, CultureInfo.InvariantCulture)] = Normalize(e.Value);
                return result;
            }
            IEnumerable sequence = value as IEnumerable;
            if (sequence != null)
            {
                List<object> result = new List<object>();
                foreach (object item in sequence) result.Add(Normalize(item));
                return result;
            }
            return Normalize(JToken.FromObject(value));
        }
    }
}
