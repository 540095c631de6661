// Stand-in for Mono.Android's Android.Content.Intent: an action with string extras.
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, System.Type type) { Component = type; }

        public string Action { get; set; }
        public System.Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
    }

    [System.Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }
}
