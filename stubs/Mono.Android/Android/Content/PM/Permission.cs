// Stand-in for Mono.Android's Android.Content.PM enums that the activity attributes and the
// permission callback name.
using System;

namespace Android.Content.PM
{
    public enum Permission { }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }
}
