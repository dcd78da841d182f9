// Stand-in for the Parse SDK's ParseObject: a class name, an object id and a set of fields,
// saved to the in-process server stand-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.Internal;
using Parse.StandIn;

namespace Parse
{
    public class ParseObject
    {
        internal readonly string className;
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public ParseObject(string className) { this.className = className; }

        public string ObjectId { get; set; }

        public DateTime? UpdatedAt { get; internal set; }

        public object this[string key]
        {
            get
            {
                object value;
                if (!fields.TryGetValue(key, out value)) throw new KeyNotFoundException("Key " + key + " not found on the ParseObject.");
                return value;
            }
            set { fields[key] = value; }
        }

        public bool ContainsKey(string key) { return fields.ContainsKey(key); }

        /// <summary>The field converted to T as the real SDK converts decoded JSON (long to int, List&lt;object&gt; to IList&lt;string&gt;, ...).</summary>
        public T Get<T>(string key) { return Conversion.To<T>(this[key]); }

        public Task SaveAsync() { return ParseServer.Save(this); }

        /// <summary>A copy with its fields in decoded-JSON form, as the client receives it from the server.</summary>
        internal ParseObject CopyDecoded()
        {
            ParseObject copy = this is ParseUser ? new ParseUser() : new ParseObject(className);
            copy.ObjectId = ObjectId;
            copy.UpdatedAt = UpdatedAt ?? ParseServer.Now;
            foreach (KeyValuePair<string, object> field in fields) copy.fields[field.Key] = Conversion.Normalize(field.Value);
            return copy;
        }
    }
}
