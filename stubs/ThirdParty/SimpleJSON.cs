// Stand-in for SimpleJSON (community JSON reader for Unity): parsing and values are handed on to Newtonsoft.Json.
// A key that is not there reads as a node that compares equal to null (and reads on as such), as in SimpleJSON.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        internal readonly JToken token; // null: a key that is not there

        internal JSONNode(JToken token) { this.token = token; }

        public static JSONNode Parse(string aJSON)
        {
            var reader = new JsonTextReader(new StringReader(aJSON)) { DateParseHandling = DateParseHandling.None };
            return new JSONNode(JToken.ReadFrom(reader));
        }

        internal bool IsNull => token == null || token.Type == JTokenType.Null;

        internal string Value
        {
            get
            {
                // A number comes back as its parsed value, written in the invariant culture, so
                // 1.50 reads as "1.5". SimpleJSON keeps the number's text as it was written in the
                // source.
                if (!(token is JValue v) || v.Value == null) return IsNull ? null : "";
                if (v.Value is bool b) return b ? "true" : "false";
                return v.Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.Value.ToString();
            }
        }

        public JSONNode this[string aKey]
        {
            get { return new JSONNode(token is JObject o ? o[aKey] : null); }
            set { if (token is JObject o) o[aKey] = value == null || value.token == null ? JValue.CreateNull() : value.token; }
        }

        public bool AsBool
        {
            get { bool b; string s = Value; return bool.TryParse(s, out b) ? b : !string.IsNullOrEmpty(s); }
        }

        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsNull;
            if (b == null) return aNull;
            JSONNode n = b as JSONNode;
            return n != null ? !ReferenceEquals(a, null) && ReferenceEquals(a.token, n.token) : ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) { return !(a == b); }

        public override bool Equals(object obj) { return this == obj; }

        public override int GetHashCode() { return token == null ? 0 : token.GetHashCode(); }
    }

    public class JSONData : JSONNode
    {
        public JSONData(string aData) : base(new JValue(aData)) { }
        public JSONData(float aData) : base(new JValue(aData)) { }
        public JSONData(double aData) : base(new JValue(aData)) { }
        public JSONData(bool aData) : base(new JValue(aData)) { }
        public JSONData(int aData) : base(new JValue(aData)) { }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }
}
