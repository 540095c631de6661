// Stand-in for Mono.Android's Android.Runtime: the enum marker of bound parameters and
// JavaDictionary, the .NET face of a Java map.
using System;
using System.Collections;
using System.Linq;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public class JavaDictionary : Java.Lang.Object
    {
        readonly IDictionary items;

        public JavaDictionary(IDictionary items) { this.items = items; }

        /// <summary>As java.util.Map.toString: {key=value, ...}.</summary>
        public override string ToString() => "{" + string.Join(", ", items.Keys.Cast<object>().Select(k => $"{k}={items[k]}")) + "}";
    }
}
