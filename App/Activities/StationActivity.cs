/*
 * Opens the station page for the location selected in the location list. It sets the title,
 * activates the hub for the location's id and gives the location to the hub's info context, then
 * fills the swipe pager and its tabs. Back goes first to the fragment of the current tab. On
 * destroy the hub is deactivated, and the selection is cleared only when the activity is
 * finishing.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using App.ViewModel;
using CommonServiceLocator;

namespace App.Activities
{
    /// <summary>
    /// A station: its process image (when it has one), its alarms and its details, for the selected location.
    /// </summary>
    [Activity(
        Label = "VASP",
        Icon = "@drawable/icon_vasp",
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class StationActivity : BaseActivity
    {
        private ViewPager swipeViewPager;

        private LocationViewModel Hub => ServiceLocator.Current.GetInstance<LocationViewModel>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_dashboard);

            // The selection must be set before this activity starts; with none, reading Name
            // throws.
            var location = App.Locator.LocationListViewModel.Selected;
            Title = location.Name;
            Hub.Activate(location.ID);
            Hub.InfoContext.Location = location;

            swipeViewPager = FindViewById<ViewPager>(Resource.Id.swipeViewPager);
            swipeViewPager.Adapter = location.YPImageAvailable
                ? new SwipeFragmentAdapter(this, FragmentManager, 3, 1, 4)
                : new SwipeFragmentAdapter(this, FragmentManager, 1, 4);

            FindViewById<TabLayout>(Resource.Id.TabLayout).SetupWithViewPager(swipeViewPager);
        }

        public override void OnBackPressed()
        {
            // The current tab's fragment handles Back first, and the activity handles it only when
            // the fragment returns false.
            if (!(swipeViewPager.Adapter as SwipeFragmentAdapter).GetRegisteredFragment(swipeViewPager.CurrentItem).OnBackPressed())
            {
                base.OnBackPressed();
            }
        }

        protected override void OnDestroy()
        {
            Hub.Deactivate();
            // When the activity is destroyed but not finishing, the selection is kept so the
            // recreated activity can read it again.
            if (IsFinishing)
                App.Locator.LocationListViewModel.ClearSelected();
            base.OnDestroy();
        }
    }
}
