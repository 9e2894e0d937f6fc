// Stand-in for Mono.Android's Android.OS: the main Looper (the phone's UI thread with its message queue and
// SynchronizationContext), Handler, Bundle, IBinder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        /// <summary>
        /// The main looper's thread is a background thread named main, made and started on first
        /// use of MainLooper, not the process's own main thread as on Android.
        /// </summary>
        private static readonly Lazy<Looper> _Main = new Lazy<Looper>(() => new Looper(), true);
        private readonly PriorityQueue<Action, (long Due, long Seq)> _Queue = new PriorityQueue<Action, (long, long)>();
        private readonly Stopwatch _Clock = Stopwatch.StartNew();
        private readonly List<Exception> _Errors = new List<Exception>();
        private readonly Thread _Thread;
        private long _Seq;
        private bool _Busy;

        private Looper()
        {
            SynchronizationContext = new UiSynchronizationContext(this);
            _Thread = new System.Threading.Thread(Loop) { IsBackground = true, Name = "main" };
            _Thread.Start();
        }

        public static Looper MainLooper => _Main.Value;

        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        /// <summary>Stand-in: true on the UI thread.</summary>
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == _Thread;

        /// <summary>Stand-in: the UI thread's SynchronizationContext (awaits on the UI thread resume through it).</summary>
        public SynchronizationContext SynchronizationContext { get; }

        /// <summary>Stand-in: queues the action on the UI thread, after delayMillis.</summary>
        public void Post(Action action, long delayMillis = 0)
        {
            lock (_Queue)
            {
                _Queue.Enqueue(action, (_Clock.ElapsedMilliseconds + System.Math.Max(0, delayMillis), _Seq++));
                Monitor.PulseAll(_Queue);
            }
        }

        /// <summary>Stand-in: runs the action on the UI thread and waits for it (a TimeoutException after timeoutMillis, as an
        /// "application not responding"); its exception is rethrown here.</summary>
        public void Invoke(Action action, int timeoutMillis = Timeout.Infinite)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            if (!done.Wait(timeoutMillis))
            {
                throw new TimeoutException("The UI thread did not answer within " + timeoutMillis + " ms (application not responding).");
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public T Invoke<T>(Func<T> function, int timeoutMillis = Timeout.Infinite)
        {
            T result = default(T);
            Invoke(() => { result = function(); }, timeoutMillis);
            return result;
        }

        /// <summary>Stand-in: waits (at most timeoutMillis) until no queued item is due and none runs.</summary>
        public bool WaitIdle(int timeoutMillis = 2000)
        {
            var end = _Clock.ElapsedMilliseconds + timeoutMillis;
            lock (_Queue)
            {
                while (_Busy || (_Queue.TryPeek(out _, out var next) && next.Due <= _Clock.ElapsedMilliseconds))
                {
                    var left = end - _Clock.ElapsedMilliseconds;
                    if (left <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(_Queue, (int)System.Math.Min(left, 50));
                }
            }
            return true;
        }

        /// <summary>Stand-in: the exceptions the UI thread's items threw (the app's crashes), taken once.</summary>
        public IList<Exception> TakeErrors()
        {
            lock (_Errors)
            {
                var errors = new List<Exception>(_Errors);
                _Errors.Clear();
                return errors;
            }
        }

        /// <summary>Stand-in: records an exception as a crash of the UI thread.</summary>
        public void ReportError(Exception error)
        {
            lock (_Errors)
            {
                _Errors.Add(error);
            }
        }

        private void Loop()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(SynchronizationContext);
            while (true)
            {
                Action action;
                lock (_Queue)
                {
                    while (true)
                    {
                        if (_Queue.TryPeek(out _, out var next))
                        {
                            var wait = next.Due - _Clock.ElapsedMilliseconds;
                            if (wait <= 0)
                            {
                                action = _Queue.Dequeue();
                                break;
                            }
                            Monitor.Wait(_Queue, (int)System.Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(_Queue);
                        }
                    }
                    _Busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An item's exception is recorded for TakeErrors and the loop goes on to the
                    // next item, where on Android an uncaught exception on the main thread ends
                    // the app.
                    ReportError(e);
                }
                finally
                {
                    lock (_Queue)
                    {
                        _Busy = false;
                        Monitor.PulseAll(_Queue);
                    }
                }
            }
        }

        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _Looper;

            public UiSynchronizationContext(Looper looper)
            {
                _Looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _Looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _Looper.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            // A null looper falls back to the main looper, where Android's constructor fails on
            // null.
            Looper = looper ?? Looper.MainLooper;
        }

        public Looper Looper { get; }

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool Post(Java.Lang.IRunnable runnable) => PostDelayed(runnable.Run, 0);

        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Post(action, delayMillis);
            // Always true, where Android returns false once the looper is quitting.
            return true;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => _Values.ContainsKey(key);

        public void PutString(string key, string value) => _Values[key] = value;
        public void PutInt(string key, int value) => _Values[key] = value;
        public void PutBoolean(string key, bool value) => _Values[key] = value;

        public string GetString(string key) => Get(key, (string)null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);

        private T Get<T>(string key, T defaultValue) => _Values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }
}
