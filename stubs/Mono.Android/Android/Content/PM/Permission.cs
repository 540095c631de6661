// Stand-in for Mono.Android's Android.Content.PM enums that the activity attributes and the
// permission callback name.
using System;

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
}
