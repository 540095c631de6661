// Stand-in for Xamarin.Essentials' Vibration: the phone's vibrator. A plain device stand-in: a
// vibration is written to stderr.
using System;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate() => Console.Error.WriteLine("Vibration: vibrate");
    }
}
