// Stand-in for Mono.Android's Android.OS.Bundle: the saved state handed to OnCreate, and a bag of
// named strings.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value) => strings[key] = value;
        public string GetString(string key) => strings.TryGetValue(key, out var v) ? v : null;
    }
}
