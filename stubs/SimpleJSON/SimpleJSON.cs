// Replacement for the SimpleJSON library (not that library): JSON.Parse and the node members the
// scripts call, handing the parsing on to Newtonsoft.Json's JToken. A missing key reads as an
// empty value.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) { return JSONNode.Wrap(JToken.Parse(text)); }
    }

    public class JSONNode
    {
        protected readonly JToken token;

        protected JSONNode(JToken token) { this.token = token; }

        internal static JSONNode Wrap(JToken token)
        {
            return token is JArray ? new JSONArray(token) : new JSONNode(token);
        }

        public JSONNode this[string key]
        {
            get { return Wrap(token is JObject o ? o[key] : null); }
        }

        public JSONNode this[int index]
        {
            get { return Wrap(token is JArray a && index < a.Count ? a[index] : null); }
        }

        public string Value
        {
            get
            {
                JValue value = token as JValue;
                return value == null || value.Value == null ? string.Empty : System.Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
        }

        public bool AsBool { get { bool.TryParse(Value, out bool result); return result; } }
        public int AsInt { get { int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result); return result; } }
        public float AsFloat { get { float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result); return result; } }
        public JSONArray AsArray { get { return this as JSONArray; } }

        public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        internal JSONArray(JToken token) : base(token) { }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            foreach (JToken item in (JArray)token) yield return Wrap(item);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
