/*
 * The dashboard screen shows swipeable fragment pages under a tab strip. Each time it resumes, it
 * asks the login service to reconnect. It goes back to the login screen when that fails, when a
 * connection-lost message arrives, or when the user logs out. Every route to login first sets
 * IgnoreAutoLogin, so the login screen waits for the user instead of logging straight back in. A
 * back press is offered to the visible page's fragment before normal navigation.
 */
using System;
using System.Timers;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using GalaSoft.MvvmLight.Messaging;
using App.Activities;
using App.DataContext;
using App.Messages;
using JimBobBennett.MvvmLight.AppCompat;

namespace App
{
    [Activity(
        Label = "VASP",
        Icon = "@drawable/icon_vasp",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class DashboardActivity : BaseActivity
    {
        /// <summary>
        /// A one-shot timer reused across resumes, so each reconnect attempt starts 100 ms after
        /// OnResume.
        /// </summary>
        private Timer reconnectTimer = new Timer();
        private ViewPager swipeViewPager;

        private void OnConnectionLostMessage(ConnectionLostMessage obj)
        {
            // Messenger callbacks may come from any thread, so starting and finishing activities
            // is marshalled onto the UI thread.
            AppCompatDispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                App.Locator.LogService.IgnoreAutoLogin = true;
                StartActivity(typeof(LoginActivity));
                Finish();
            });
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_dashboard);

            SupportActionBar.SetHomeButtonEnabled(false);

            swipeViewPager = FindViewById<ViewPager>(Resource.Id.swipeViewPager);

            swipeViewPager.Adapter = new SwipeFragmentAdapter(this, FragmentManager, 1, 2);

            var tabLayout = FindViewById<TabLayout>(Resource.Id.TabLayout);

            tabLayout.SetupWithViewPager(swipeViewPager);

            // Subscribes this activity to connection-lost messages from any sender.
            Messenger.Default.Register<ConnectionLostMessage>(this, OnConnectionLostMessage);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.dashboard_menu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // On logout, auto-login is suppressed and the dashboard is replaced by the login
            // screen; the item still goes on to the base handler.
            if (item.ItemId == Resource.Id.mnuLogout)
            {
                App.Locator.LogService.IgnoreAutoLogin = true;
                StartActivity(typeof (LoginActivity));
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnResume()
        {
            reconnectTimer.Interval = 100;
            // Removing the handler before adding it keeps exactly one handler attached, even
            // though OnResume runs on every return to this screen.
            reconnectTimer.Elapsed -= ReconnectTimerTick;
            reconnectTimer.Elapsed += ReconnectTimerTick;
            // With AutoReset off, the timer fires once per resume instead of every 100 ms.
            reconnectTimer.AutoReset = false;
            reconnectTimer.Start();
            // Clears any location filter on the alarm list whenever the dashboard comes back into
            // view.
            App.Locator.AlarmListViewModel.LocationFilter = null;

            base.OnResume();
        }

        /// <summary>
        /// Runs when the timer elapses. If the login service reports that it could not reconnect,
        /// the user is sent to login the same way as on logout.
        /// </summary>
        private async void ReconnectTimerTick(object sender, ElapsedEventArgs e)
        {
            var reconnected = await App.Locator.LogService.Reconnect("Reconnect");
            if (!reconnected)
            {
                App.Locator.LogService.IgnoreAutoLogin = true;
                StartActivity(typeof(LoginActivity));
                Finish();
            }
        }

        public override void OnBackPressed()
        {
            // The fragment on the current page handles back first; the activity navigates back
            // only when that fragment returns false.
            if (!(swipeViewPager.Adapter as SwipeFragmentAdapter).GetRegisteredFragment(swipeViewPager.CurrentItem).OnBackPressed())
            {
                base.OnBackPressed();
            }
        }
    }
}
