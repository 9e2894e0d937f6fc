/*
 * Lists locations from the shared LocationListViewModel, filters them through the adapter as the
 * search text changes, and opens StationActivity for a tapped location. The adapter, the
 * collection handler and the load command are all set up in OnCreateView, so locations are
 * reloaded each time the view is created. OnDestroy removes the collection handler.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Common;
using App.ViewModel;
using DataModel.Model;

namespace App.Activities
{
    public class LocationFragment : BaseFragment
    {
        View view;
        ListView locationListView;
        LocationListViewModel locationListViewModel;
        LocationListAdapter locationListAdapter;
        SearchView searchView;

        public LocationFragment():base() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            locationListViewModel = App.Locator.LocationListViewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            view = inflater.Inflate(Resource.Layout.fragment_locationlist, container, false);

            locationListView = view.FindViewById<ListView>(Resource.Id.locationListView);
            
            locationListAdapter = new LocationListAdapter(this, locationListViewModel.Items);
            locationListView.Adapter = locationListAdapter;

            locationListViewModel.Items.CollectionChanged += CollectionChanged;

            locationListViewModel.LoadLocationsCommand.Execute(null);

            locationListView.ItemClick += LocationListViewItemClick;

            searchView = view.FindViewById<SearchView>(Resource.Id.locationsearch);
            searchView.QueryTextChange += (sender, args) =>
            {
                // The adapter's Filter takes a Java character sequence, so the text is wrapped
                // first. Android runs the filtering on a worker thread.
                var newFilter = new Java.Lang.String(args.NewText);
                locationListAdapter.Filter.InvokeFilter(newFilter);
            };

            return view;
        }

        private void LocationListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Reading through the adapter uses its current, possibly filtered, items, so the
            // position matches the row the user saw. The selection is stored in the shared view
            // model for later screens.
            locationListViewModel.Selected = locationListAdapter[e.Position];

            Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)view.Context.GetSystemService(Android.Content.Context.InputMethodService);
            // Hides the soft keyboard opened by the search box before switching activity.
            imm.HideSoftInputFromWindow(view.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);

            Activity.StartActivity(typeof(StationActivity));
        }

        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            (locationListView.Adapter as LocationListAdapter).ListUpdated();
        }

        public override void OnDestroy()
        {
            locationListViewModel.Items.CollectionChanged -= CollectionChanged;
            base.OnDestroy();
        }
    }
}
