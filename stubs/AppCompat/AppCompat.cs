// Replacement of JimBobBennett.MvvmLight.AppCompat (not served by any registry): AppCompatActivityBase, which tracks the
// current activity, and AppCompatDispatcherHelper, which runs actions on its UI thread.
using System;
using Android.OS;
using Android.Support.V7.App;
using GalaSoft.MvvmLight.Threading;
using JimBobBennett.MvvmLight.AppCompat.Platform;

namespace JimBobBennett.MvvmLight.AppCompat
{
    public class AppCompatActivityBase : AppCompatActivity
    {
        public static AppCompatActivityBase CurrentActivity => ActivityTracker.Current as AppCompatActivityBase;

        public static void GoBack() => CurrentActivity?.OnBackPressed();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            DispatcherHelper.Initialize();
            ActivityTracker.Current = this;
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            ActivityTracker.Current = this;
            base.OnResume();
        }

        protected override void OnDestroy()
        {
            if (ActivityTracker.Current == this)
            {
                ActivityTracker.Current = null;
            }
            base.OnDestroy();
        }
    }

    public static class AppCompatDispatcherHelper
    {
        /// <summary>Runs the action at once on the UI thread, else queues it there (through the current activity, if any).</summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null)
            {
                return;
            }
            if (ActivityTracker.Current != null)
            {
                ActivityTracker.Current.RunOnUiThread(action);
            }
            else if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Looper.MainLooper.Post(action);
            }
        }
    }
}

namespace JimBobBennett.MvvmLight.AppCompat.Platform
{
    /// <summary>The activity last created or resumed (and not yet destroyed).</summary>
    public static class ActivityTracker
    {
        public static Android.App.Activity Current { get; set; }
    }
}
