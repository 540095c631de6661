// Stand-in for Mono.Android's Android.Content.Intent: an action with string extras.
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }
        /// <summary>
        /// The action is ignored, unlike Android; so are component and flags.
        /// </summary>
        public Intent(string action) { }
        public Intent(Context context, System.Type type) { }

        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
    }

    [System.Flags]
    public enum ActivityFlags { ClearTop = 0x4000000 }
}
