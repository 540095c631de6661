// Stand-in for Mono.Android's Android.Util.Log: logcat lines written to stderr.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.Error.WriteLine($"D/{tag}: {msg}");
            return 0;
        }

        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));
    }
}
