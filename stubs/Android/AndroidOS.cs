// Stand-in for the Android host: Android.OS (the main thread's Looper and Handler, Bundle, Build,
// IBinder). The stand-in has one main thread: whatever thread runs Looper.RunPending, RunUntil or
// RunLoop. Everything that Android runs "on the UI thread" is queued here and runs there, in order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The main loop. Work is posted from any thread and runs, in posting order once due, on the
    /// thread that pumps the loop. A host program calls RunLoop; a test calls RunPending or RunUntil
    /// after each user action.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly object Gate = new object();
        private static readonly List<(long Due, Action Work)> Queue = new List<(long, Action)>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => IsMainThread ? MainLooper : null;

        /// <summary>
        /// The thread that pumped the loop last; null before the first pump.
        /// </summary>
        public static Thread MainThread { get; private set; }

        public static bool IsMainThread => MainThread == null || MainThread == Thread.CurrentThread;

        /// <summary>
        /// Makes the calling thread the main thread (the host program's or test's thread).
        /// </summary>
        public static void PrepareMainLooper() => MainThread = Thread.CurrentThread;

        /// <summary>
        /// The SynchronizationContext whose Post queues work on this loop.
        /// </summary>
        public static SynchronizationContext SynchronizationContext { get; } = new MainLoopContext();

        public static void Post(Action work) => PostDelayed(work, 0);

        public static void PostDelayed(Action work, long delayMillis)
        {
            lock (Gate)
            {
                var due = Clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                // Stable order: after every item due at or before this one.
                var index = Queue.FindLastIndex(item => item.Due <= due) + 1;
                Queue.Insert(index, (due, work));
                Monitor.PulseAll(Gate);
            }
        }

        /// <summary>
        /// Runs every item that is due, including items they post, until none is due. Returns how
        /// many ran. An exception thrown by an item ends the run and reaches the caller, as an
        /// uncaught exception on the main thread ends an Android app.
        /// </summary>
        public static int RunPending()
        {
            PrepareMainLooper();
            var count = 0;
            while (TryRunOne(0))
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Pumps the loop, waiting for work posted from other threads (network answers, timers),
        /// until the condition holds or the timeout passes. Returns the condition's last value.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int timeoutMillis = 10000)
        {
            PrepareMainLooper();
            var end = Clock.ElapsedMilliseconds + timeoutMillis;
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                var left = end - Clock.ElapsedMilliseconds;
                if (left <= 0)
                {
                    return false;
                }
                TryRunOne((int)Math.Min(left, 50));
            }
        }

        /// <summary>
        /// Runs the loop on the calling thread until the token is cancelled (a host program's
        /// main).
        /// </summary>
        public static void RunLoop(CancellationToken token)
        {
            PrepareMainLooper();
            using (token.Register(() => Post(() => { })))
            {
                while (!token.IsCancellationRequested)
                {
                    TryRunOne(100);
                }
            }
        }

        private static bool TryRunOne(int waitMillis)
        {
            Action work;
            lock (Gate)
            {
                var end = Clock.ElapsedMilliseconds + waitMillis;
                while (Queue.Count == 0 || Queue[0].Due > Clock.ElapsedMilliseconds)
                {
                    var now = Clock.ElapsedMilliseconds;
                    if (now >= end)
                    {
                        return false;
                    }
                    var next = Queue.Count == 0 ? end : Math.Min(end, Queue[0].Due);
                    Monitor.Wait(Gate, (int)Math.Max(1, next - now));
                }
                work = Queue[0].Work;
                Queue.RemoveAt(0);
            }

            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            try
            {
                work();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return true;
        }

        private sealed class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// Queues work on the main loop (every Handler here is bound to it).
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.PostDelayed(action, delayMillis);
            return true;
        }
    }

    /// <summary>
    /// Key-value state handed to fragments and activities.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public bool GetBoolean(string key) => GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => _values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;

        public void PutDouble(string key, double value) => _values[key] = value;

        public double GetDouble(string key) => _values.TryGetValue(key, out var value) && value is double d ? d : 0;

        public void PutFloat(string key, float value) => _values[key] = value;

        public float GetFloat(string key) => GetFloat(key, 0);

        public float GetFloat(string key, float defaultValue) => _values.TryGetValue(key, out var value) && value is float f ? f : defaultValue;
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        /// <summary>
        /// The stand-in reports Android 10 (API 29).
        /// </summary>
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}
