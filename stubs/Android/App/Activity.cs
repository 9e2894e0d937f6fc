// Stand-in for Mono.Android's Android.App activities: Activity, Application, the [Activity]/[Application] attributes, Result,
// and ActivityThread (the phone's activity stack: start, finish, back, launch).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AllowBackup { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        /// <summary>
        /// Ignores both arguments, unlike Mono.Android, where this constructor binds the managed
        /// instance to the given Java object.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context => ActivityThread.Application;

        public static SynchronizationContext SynchronizationContext => Looper.MainLooper.SynchronizationContext;

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }    }

    public class Activity : ContextWrapper
    {
        internal enum State
        {
            Initial,
            Created,
            Started,
            Resumed,
            Destroyed
        }

        private FrameLayout _Content;
        private IMenu _Menu;
        private string _Title;
        private bool _Stopped;

        public Activity()
        {
            FragmentManager = new FragmentManager(this);
        }

        internal State LifeState { get; private set; }

        internal Activity Caller { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        public Intent Intent { get; set; }

        public ComponentName CallingActivity { get; internal set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed => LifeState == State.Destroyed;

        public FragmentManager FragmentManager { get; }

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        /// <summary>Stand-in: the window features requested (RequestWindowFeature).</summary>
        public ISet<WindowFeatures> RequestedFeatures { get; } = new HashSet<WindowFeatures>();

        /// <summary>The title: the [Activity] Label unless set.</summary>
        public string Title
        {
            get
            {
                if (_Title == null)
                {
                    var label = GetType().GetCustomAttribute<ActivityAttribute>()?.Label
                        ?? ResourceTable.App?.GetTypes().Select(t => t.GetCustomAttribute<ApplicationAttribute>()?.Label).FirstOrDefault(l => l != null);
                    _Title = ResourceTable.ResolveText(label) ?? "";
                }
                return _Title;
            }
            set => _Title = value;
        }

        /// <summary>Stand-in: the window's content frame (android:id/content) that SetContentView fills.</summary>
        public ViewGroup ContentView => _Content ?? (_Content = new FrameLayout(this) { Id = Resource.Id.Content });

        /// <summary>Stand-in: the options menu as shown: made once by OnCreateOptionsMenu (and the fragments'), null if it returned false.</summary>
        public IMenu OptionsMenu
        {
            get
            {
                if (_Menu == null)
                {
                    var menu = new MenuBuilder();
                    if (OnCreateOptionsMenu(menu))
                    {
                        FragmentManager.DispatchCreateOptionsMenu(menu, MenuInflater);
                        _Menu = menu;
                    }
                }
                return _Menu != null && OnPrepareOptionsMenu(_Menu) ? _Menu : null;
            }
        }

        public void SetTitle(int titleId) => Title = GetString(titleId);

        /// <summary>
        /// Always returns true and never checks when it is called; Android throws
        /// AndroidRuntimeException if a feature is requested after content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => RequestedFeatures.Add(featureId) || true;

        public virtual void InvalidateOptionsMenu() => _Menu = null;

        public virtual void SetContentView(int layoutResID)
        {
            ContentView.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, ContentView, true);
        }

        public virtual void SetContentView(View view)
        {
            ContentView.RemoveAllViews();
            ContentView.AddView(view, new ViewGroup.LayoutParams(-1, -1));
        }

        public virtual View FindViewById(int id) => ContentView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>Runs the action at once on the UI thread, else queues it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

        public override void StartActivity(Intent intent) => ActivityThread.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            ActivityThread.Finish(this);
        }

        /// <summary>Pops the fragment back stack, else finishes.</summary>
        public virtual void OnBackPressed()
        {
            if (!FragmentManager.PopBackStackImmediate())
            {
                Finish();
            }
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>An options-menu pick: OnOptionsItemSelected, then the fragments'.</summary>
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item) || FragmentManager.DispatchOptionsItemSelected(item);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void DeliverResult(Activity from) => OnActivityResult(from.RequestCode, from.ResultCode, from.ResultData);

        /// <summary>Runs the lifecycle callbacks from the present state to target, the fragments following.</summary>
        internal void MoveTo(State target)
        {
            if (LifeState == State.Destroyed || (LifeState == State.Initial && target == State.Destroyed))
            {
                LifeState = State.Destroyed;
                return;
            }
            var goal = target == State.Destroyed ? State.Created : target;
            while (LifeState < goal)
            {
                switch (LifeState)
                {
                    case State.Initial:
                        LifeState = State.Created;
                        OnCreate(null);
                        FragmentManager.ExecutePendingTransactions();
                        FragmentManager.DispatchState();
                        if (IsFinishing)
                        {
                            return;
                        }
                        break;
                    case State.Created:
                        if (_Stopped)
                        {
                            OnRestart();
                        }
                        LifeState = State.Started;
                        OnStart();
                        FragmentManager.DispatchState();
                        break;
                    case State.Started:
                        LifeState = State.Resumed;
                        OnResume();
                        FragmentManager.DispatchState();
                        OnPostResume();
                        break;
                }
            }
            while (LifeState > goal)
            {
                if (LifeState == State.Resumed)
                {
                    LifeState = State.Started;
                    FragmentManager.DispatchState();
                    OnPause();
                }
                else
                {
                    LifeState = State.Created;
                    _Stopped = true;
                    FragmentManager.DispatchState();
                    OnStop();
                }
            }
            if (target == State.Destroyed)
            {
                LifeState = State.Destroyed;
                FragmentManager.DispatchState();
                foreach (var dialog in Dialog.Showing.Where(d => d.Context == this))
                {
                    dialog.Dismiss();
                }
                OnDestroy();
            }
        }
    }

    /// <summary>Stand-in: the phone's activity stack. Starting and finishing are queued on the UI thread, as on Android.</summary>
    public static class ActivityThread
    {
        private static readonly List<Activity> _Stack = new List<Activity>();
        private static Application _Application;

        public static Application Application
        {
            get
            {
                if (_Application == null)
                {
                    Interlocked.CompareExchange(ref _Application, new Application(), null);
                }
                return _Application;
            }
        }

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (_Stack)
                {
                    return _Stack.ToArray();
                }
            }
        }

        public static Activity Top
        {
            get
            {
                lock (_Stack)
                {
                    return _Stack.LastOrDefault();
                }
            }
        }

        /// <summary>The activity type with [Activity(MainLauncher = true)] in the app, null if none.</summary>
        public static Type FindLauncher(Assembly app) => app.GetTypes().FirstOrDefault(t =>
            typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Clears the phone, creates the app's Application (its subclass, if any) and starts the launcher (or the given activity).</summary>
        public static void Launch(Assembly app, Type activity = null)
        {
            Looper.MainLooper.Invoke(() =>
            {
                Reset();
                ResourceTable.App = app;
                var type = app.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
                var application = type == null ? new Application()
                    : type.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) }) != null
                        ? (Application)Activator.CreateInstance(type, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
                        : (Application)Activator.CreateInstance(type);
                _Application = application;
                application.OnCreate();
                activity = activity ?? FindLauncher(app) ?? throw new InvalidOperationException("No activity of " + app.GetName().Name + " has [Activity(MainLauncher = true)].");
                StartActivity(application, new Intent(application, activity), -1);
            });
        }

        /// <summary>Destroys every activity, closes the dialogs and the toast (on the UI thread).</summary>
        public static void Reset()
        {
            Looper.MainLooper.Invoke(() =>
            {
                foreach (var activity in Activities.Reverse())
                {
                    lock (_Stack)
                    {
                        _Stack.Remove(activity);
                    }
                    activity.MoveTo(Activity.State.Destroyed);
                }
                foreach (var dialog in Dialog.Showing)
                {
                    dialog.Dismiss();
                }
                Toast.Shown?.Cancel();
            });
        }

        /// <summary>The Back key: cancels the open dialog if it may be, else the top activity's OnBackPressed.</summary>
        public static void Back()
        {
            Looper.MainLooper.Invoke(() =>
            {
                var dialog = Dialog.Showing.LastOrDefault(d => !(d.Context is Activity a) || a == Top);
                if (dialog != null)
                {
                    if (dialog.Cancelable)
                    {
                        dialog.Cancel();
                    }
                    return;
                }
                Top?.OnBackPressed();
            });
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            // An intent with no component throws InvalidOperationException here, unlike Android,
            // which throws ActivityNotFoundException when no activity matches the intent.
            var type = intent.Component?.Type ?? throw new InvalidOperationException("No Activity found to handle the intent");
            Looper.MainLooper.Post(() =>
            {
                if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                {
                    foreach (var old in Activities)
                    {
                        Remove(old);
                    }
                }
                else if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
                {
                    var stack = Activities.ToList();
                    var index = stack.FindLastIndex(a => a.GetType() == type);
                    foreach (var old in index < 0 ? Enumerable.Empty<Activity>() : stack.Skip(index))
                    {
                        Remove(old);
                    }
                }
                var previous = Top;
                previous?.MoveTo(Activity.State.Started);
                Activity activity;
                try
                {
                    activity = (Activity)Activator.CreateInstance(type);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }
                activity.Intent = intent;
                if (requestCode >= 0 && from is Activity caller)
                {
                    activity.Caller = caller;
                    activity.RequestCode = requestCode;
                    activity.CallingActivity = new ComponentName(caller, caller.GetType());
                }
                lock (_Stack)
                {
                    _Stack.Add(activity);
                }
                activity.MoveTo(Activity.State.Resumed);
                if (previous != null && !previous.IsFinishing && Top != previous)
                {
                    previous.MoveTo(Activity.State.Created);
                    if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    {
                        previous.Finish();
                    }
                }
            });
        }

        internal static void Finish(Activity activity)
        {
            Looper.MainLooper.Post(() =>
            {
                bool wasTop;
                lock (_Stack)
                {
                    if (!_Stack.Contains(activity))
                    {
                        return;
                    }
                    wasTop = _Stack.Last() == activity;
                    _Stack.Remove(activity);
                }
                if (activity.LifeState == Activity.State.Resumed)
                {
                    activity.MoveTo(Activity.State.Started);
                }
                var top = Top;
                if (wasTop && top != null)
                {
                    if (activity.RequestCode >= 0 && activity.Caller == top)
                    {
                        top.DeliverResult(activity);
                    }
                    top.MoveTo(Activity.State.Resumed);
                }
                activity.MoveTo(Activity.State.Destroyed);
            });
        }

        private static void Remove(Activity activity)
        {
            lock (_Stack)
            {
                _Stack.Remove(activity);
            }
            activity.MoveTo(Activity.State.Destroyed);
        }
    }
}
