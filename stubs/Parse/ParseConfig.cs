// Stand-in for the Parse SDK's ParseConfig: the server's config values, fetched from the in-process server stand-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.Internal;
using Parse.StandIn;

namespace Parse
{
    public class ParseConfig
    {
        private static ParseConfig s_current;
        private readonly IDictionary<string, object> m_values;

        internal ParseConfig(IDictionary<string, object> values) { m_values = values; }

        /// <summary>The config last fetched (an empty one before any fetch).</summary>
        public static ParseConfig CurrentConfig
        {
            get { return s_current ?? (s_current = new ParseConfig(new Dictionary<string, object>())); }
        }

        internal static void Clear() { s_current = null; }

        public static Task<ParseConfig> GetAsync()
        {
            s_current = ParseServer.FetchConfig();
            return Task.FromResult(s_current);
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            result = default(T);
            object value;
            if (!m_values.TryGetValue(key, out value)) return false;
            try { result = Conversion.To<T>(value); return true; }
            catch (Exception) { return false; }
        }
    }
}
