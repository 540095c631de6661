// Stand-in for Android's main (UI) thread and its Looper, which Xamarin.Forms.Platform.Android
// posts to: one dedicated thread running queued work in order, with its own SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class MainLoop : SynchronizationContext
    {
        /// <summary>The process's one main thread, started on first use.</summary>
        public static MainLoop Current { get; } = new MainLoop();

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending;
        long lastActive = DateTime.UtcNow.Ticks;

        MainLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        /// <summary>True when nothing is queued or running and nothing was for the given time.</summary>
        public bool IsIdle(TimeSpan quiet) =>
            Volatile.Read(ref pending) == 0 && DateTime.UtcNow.Ticks - Interlocked.Read(ref lastActive) >= quiet.Ticks;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            Interlocked.Exchange(ref lastActive, DateTime.UtcNow.Ticks);
            queue.Add(() => d(state));
        }

        /// <summary>Runs the work on the main thread and returns when it is done, passing on its exception.</summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            error?.Throw();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // An exception nothing caught on the main thread: the phone would show the crash.
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
                    Platform.Output?.Invoke("EXCEPTION " + e.GetType().Name + ": " + e.Message);
                }
                Interlocked.Exchange(ref lastActive, DateTime.UtcNow.Ticks);
                Interlocked.Decrement(ref pending);
            }
        }
    }
}
