/*
 * Turns Newtonsoft's JSON tokens into the plain objects the rest of the code (and the Parse
 * client) works with: an object becomes a Dictionary<string, object>, an array an object[], and
 * a value its .NET value (string, long, double, bool, DateTime or null), nested to any depth.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Jallatro.Utils
{
	public class JSONUtil
	{
		public static Dictionary<string, object> DeserializeDictionary(string json)
		{
			return ConvertJObject(JObject.Parse(json));
		}

		public static Dictionary<string, object> ConvertJObject(JObject jObject)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();

			foreach (KeyValuePair<string, JToken> property in jObject)
			{
				result[property.Key] = ConvertJToken(property.Value);
			}

			return result;
		}

		/// <summary>
		/// Typed form for a flat object, e.g. {"Gold": 10} as a Dictionary&lt;string, int&gt;.
		/// </summary>
		public static Dictionary<T1, T2> ConvertJObject<T1, T2>(JObject jObject)
		{
			return jObject.ToObject<Dictionary<T1, T2>>();
		}

		public static object[] ConvertJArray(JArray jArray)
		{
			object[] result = new object[jArray.Count];

			for (int i = 0; i < jArray.Count; i++)
			{
				result[i] = ConvertJToken(jArray[i]);
			}

			return result;
		}

		private static object ConvertJToken(JToken token)
		{
			if (token is JObject)
			{
				return ConvertJObject((JObject)token);
			}

			if (token is JArray)
			{
				return ConvertJArray((JArray)token);
			}

			return ((JValue)token).Value;
		}
	}
}
