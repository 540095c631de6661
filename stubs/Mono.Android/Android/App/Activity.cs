// Stand-in for Mono.Android's Android.App.Activity and Android.App.Application: the activity
// lifecycle as the device host drives it (OnCreate on the main thread, results of started
// activities back into OnActivityResult on the main thread).
using System;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        /// <summary>The activity the host launched; stand-ins that start activities use it.</summary>
        public static Activity Current { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        /// <summary>Runs OnCreate as Android does when it launches the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>
        /// A started activity is a function from its intent to its result; the result comes back
        /// into OnActivityResult on the main thread, after the caller has returned.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode, Func<Intent, (Result, Intent)> startedActivity)
        {
            var context = Application.SynchronizationContext;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var (result, data) = startedActivity(intent);
                void deliver(object state) => OnActivityResult(requestCode, result, data);
                if (context != null)
                    context.Post(deliver, null);
                else
                    deliver(null);
            });
        }
    }

    public class Application : Context
    {
        /// <summary>The application context: the launched activity.</summary>
        public static Context Context => Activity.Current;

        /// <summary>The main thread's context; the host's main loop installs it.</summary>
        public static SynchronizationContext SynchronizationContext { get; set; }
    }
}
