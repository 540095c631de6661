// Stand-in for Mono.Android's Org.Json.JSONObject: a JSON object of named values.
using System.Collections.Generic;

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        readonly Dictionary<string, Java.Lang.Object> values = new Dictionary<string, Java.Lang.Object>();

        public JSONObject Put(string name, Java.Lang.Object value)
        {
            values[name] = value;
            return this;
        }

        /// <summary>The value's text, or "" when there is none.</summary>
        public string OptString(string name) => values.TryGetValue(name, out var v) && v != null ? v.ToString() : "";
    }
}
