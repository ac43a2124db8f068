// Stand-in for Mono.Android's Android.OS namespace: device build values, Bundle, the Looper message loop and Handler, Vibrator.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;
using Java.Util;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        P = 28
    }

    /// <summary>The device: plain values of a phone with a release build ("user"; "userdebug" would make the app pick its simulators).</summary>
    public static class Build
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string Model { get; set; } = "Pixel 3";
        public static string Type { get; set; } = "user";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
            public static string Release { get; set; } = "9";
        }
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;

        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;

        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;

        public void PutParcelable(string key, IParcelable value) => values[key] = value;

        public IParcelable GetParcelable(string key) => values.TryGetValue(key, out var value) ? value as IParcelable : null;
    }

    /// <summary>An object that can be put in a Bundle (Intent, Uri).</summary>
    public interface IParcelable : IJavaObject
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public override bool Equals(object obj) => obj is ParcelUuid other && Equals(other.Uuid, Uuid);

        public override int GetHashCode() => Uuid.GetHashCode();

        public override string ToString() => Uuid.ToString();
    }

    public static class SystemClock
    {
        public static long UptimeMillis() => Environment.TickCount64;
    }

    /// <summary>
    /// A message loop. The host runs the main one (<see cref="MainLooper"/>) on its main thread with <see cref="Loop"/>
    /// or message by message with <see cref="RunOne"/>; while a message runs, SynchronizationContext.Current posts back
    /// to the loop. An exception escaping a message goes to AndroidEnvironment.UnhandledExceptionRaiser, then is rethrown.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper current;

        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly SemaphoreSlim pending = new SemaphoreSlim(0);
        private volatile bool quit;

        internal Looper()
        {
            SynchronizationContext = new LooperSynchronizationContext(this);
        }

        public static Looper MainLooper { get; } = new Looper();

        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>The thread that runs (or last ran) this loop's messages.</summary>
        public Thread Thread { get; private set; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public void Post(Action action)
        {
            queue.Enqueue(action);
            pending.Release();
        }

        /// <summary>Runs the next message on the calling thread, waiting up to the timeout for one; false when none came.</summary>
        public bool RunOne(int millisecondsTimeout = 0)
        {
            if (!pending.Wait(millisecondsTimeout))
                return false;
            queue.TryDequeue(out var action);
            var previousLooper = current;
            var previousContext = SynchronizationContext.Current;
            Thread = Thread.CurrentThread;
            current = this;
            SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            try
            {
                action();
            }
            catch (Exception e) when (AndroidEnvironment.RaiseUnhandled(this, e))
            {
            }
            finally
            {
                current = previousLooper;
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
            return true;
        }

        /// <summary>Runs messages on the calling thread until <see cref="Quit"/>.</summary>
        public void Loop()
        {
            quit = false;
            while (!quit)
                RunOne(Timeout.Infinite);
        }

        /// <summary>
        /// Messages still queued stay queued, and Loop can run again afterwards. Android's quit
        /// discards pending messages, and a looper that has quit never loops again.
        /// </summary>
        public void Quit()
        {
            quit = true;
            Post(() => { });
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() =>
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

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        /// <summary>
        /// This always gives true, even after the loop has quit. Android's Handler returns false
        /// and drops the message once its looper is quitting.
        /// </summary>
        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }
    }

    /// <summary>A thread running its own Looper.</summary>
    public class HandlerThread : Java.Lang.Object
    {
        private readonly string name;

        public HandlerThread(string name)
        {
            this.name = name;
        }

        public Looper Looper { get; } = new Looper();

        public void Start() => new Thread(Looper.Loop) { IsBackground = true, Name = name }.Start();

        public bool Quit()
        {
            Looper.Quit();
            return true;
        }
    }

    /// <summary>Holds the pattern it vibrates, for the host to show.</summary>
    public class Vibrator : Java.Lang.Object
    {
        public bool HasVibrator => true;

        public long[] Pattern { get; private set; }

        /// <summary>
        /// The repeat argument is ignored here. Android's Vibrator repeats the pattern from that
        /// index, or plays it once for -1.
        /// </summary>
        public void Vibrate(long[] pattern, int repeat) => Pattern = pattern;

        public void Cancel() => Pattern = null;
    }
}
