/*
 * Shows the alarms of a shared alarm view model in a list where tapping rows builds a
 * multi-selection, filters them with a three-entry spinner, and offers two image buttons that act
 * on the selection. OnCreate takes both view models from App.Locator, and OnViewCreated then
 * builds the AlarmListAdapter over the same Alarms and SelectedItems collections, wires all
 * handlers and starts loading. A location already selected in LocationListViewModel becomes the
 * alarm location filter before the load. Both buttons stay dimmed at alpha 50 until CanAcknowledge
 * or CanAssign allows them, which brings them to 255. OnDestroy detaches the collection handler
 * and calls the adapter's Cleanup.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Common;
using App.ViewModel;
using DataModel.Model;
using System.Collections.Generic;

namespace App.Activities
{
    public class AlarmFragment : BaseFragment
    {
        private const string VIEW_PARENT = "view_parent";
        private ListView alarmListView;
        private AndroidAlarmListViewModel alarmListViewModel;
        public AlarmListAdapter alarmListAdapter;
        private LocationListViewModel locationListViewModel;
        private Spinner AlarmFilterSpinner;

        public AlarmFragment() : base() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Both view models come from the shared locator, so the location selection made in
            // LocationFragment is visible here.
            alarmListViewModel = App.Locator.AlarmListViewModel;
            locationListViewModel = App.Locator.LocationListViewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_alarmlist, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            alarmListView = view.FindViewById<ListView>(Resource.Id.alarmListView);

            // The adapter shares the view model's SelectedItems collection, so selection changes
            // made here redraw the list through the adapter's own subscription.
            alarmListAdapter = new AlarmListAdapter(this, alarmListViewModel.Alarms, alarmListViewModel.SelectedItems);

            alarmListView.Adapter = alarmListAdapter;

            alarmListViewModel.Alarms.CollectionChanged += CollectionChanged;

            alarmListView.FastScrollEnabled = true;

            alarmListView.ItemClick += AlarmListItemClick;

            // The location filter must be set before LoadNewAlarmsCommand runs.
            if (locationListViewModel.HasSelection)
            {
                alarmListViewModel.LocationFilter = locationListViewModel.Selected;
            }

            alarmListViewModel.LoadNewAlarmsCommand.Execute(null);

            AlarmFilterSpinner = view.FindViewById(Resource.Id.AlarmFilterSpinner) as Spinner;

            // The order of these three strings fixes the mapping in
            // AlarmFilterSpinnerSelectedItem: 0 is in front, 1 confirmed, 2 all.
            var spinnerAdapter = new ArrayAdapter<string>(
                Activity.ApplicationContext,
                Android.Resource.Layout.SimpleSpinnerItem,
                new string[] {
                    Resources.GetString(Resource.String.txtBoxFrontFilter),
                    Resources.GetString(Resource.String.txtConfirmedFilter),
                    Resources.GetString(Resource.String.txtAllFilter)
                }
            );

            AlarmFilterSpinner.Adapter = spinnerAdapter;

            if (locationListViewModel.HasSelection)
            {
                // With a location chosen, the spinner starts on the confirmed entry, position 1.
                AlarmFilterSpinner.SetSelection(1);
            }

            AlarmFilterSpinner.ItemSelected += AlarmFilterSpinnerSelectedItem;

            var acknowledgeButton = view.FindViewById(Resource.Id.OkImage) as ImageView;

            acknowledgeButton.Click += OkImageClick;

            acknowledgeButton.LongClick += OkImageLongClick;

            // The CancelImage view acts as the assign button: a tap opens the cause dialog and a
            // long press shows a hint.
            var assignButton = view.FindViewById(Resource.Id.CancelImage) as ImageView;

            assignButton.LongClick += CancelImageLongClick;


            assignButton.Click += CancelImageClick;

            acknowledgeButton.ImageAlpha = 50;
            assignButton.ImageAlpha = 50;
        }

        public override void OnDestroy()
        {
            // Unsubscribing matters because the view model outlives this fragment and would
            // otherwise keep calling into a destroyed fragment.
            alarmListViewModel.Alarms.CollectionChanged -= CollectionChanged;

            alarmListAdapter.Cleanup();

            base.OnDestroy();
        }

        public override void OnResume()
        {
            base.OnResume();
            // The exact type is compared, so a subclass of DashboardActivity does not reset the
            // filter here.
            if (this.Activity.GetType() == typeof(DashboardActivity))
            {
                AlarmFilterSpinner.SetSelection(0);
                alarmListViewModel.SetAlarmFilterCommand.Execute(AlarmListViewModel.AlarmListFilterType.Infront);
            }
        }

        private void CancelImageLongClick(object sender, View.LongClickEventArgs e)
        {
            Toast.MakeText(Activity.ApplicationContext, Resource.String.assignAlarm, ToastLength.Long).Show();
        }

        private void OkImageLongClick(object sender, View.LongClickEventArgs e)
        {
            Toast.MakeText(Activity.ApplicationContext, Resource.String.acknowledgeAlarm, ToastLength.Long).Show();
        }

        private void CancelImageClick(object sender, System.EventArgs e)
        {
            if (alarmListViewModel.CanAssign)
            {
                FragmentTransaction transaction = FragmentManager.BeginTransaction();
                // Putting the dialog on the back stack lets the back button pop it.
                transaction.AddToBackStack(null);

                var causeDialog = new AlarmCauseDialog(alarmListViewModel);

                // Each cause has its spaces replaced by underscores and is looked up as a string
                // resource, so "Door open" looks for Door_open. GetIdentifier returns 0 when no
                // resource exists, and then the raw text is shown.
                foreach (var causeString in AppData.Causes)
                {
                    //Translate casues here
                    int id = Resources.GetIdentifier(causeString.Replace(" ", "_"), "string", Activity.PackageName);
                    string causeStringTranslated = id > 0 ? Resources.GetString(id) : causeString;

                    causeDialog.Causes.Add(causeStringTranslated);
                }

                causeDialog.Show(transaction, "causeDialog");
            }
        }

        public override bool OnBackPressed()
        {
            // Back first clears a non-empty selection and turns off multi-select, returning true;
            // with nothing selected it returns false.
            if(alarmListViewModel.SelectedItems.Count > 0)
            {
                alarmListViewModel.ClearSelected();
                alarmListAdapter.MultiSelectEnabled = false;
                return true;
            }
            return false;
        }

        private void OkImageClick(object sender, System.EventArgs e)
        {
            if (alarmListViewModel.CanAcknowledge)
            {
                alarmListViewModel.AcknowledgeCommand.Execute(null);
                // After acknowledging, the selection is emptied and both buttons are dimmed again
                // because nothing is selected.
                alarmListViewModel.ClearSelected();
                alarmListAdapter.MultiSelectEnabled = false;                

                var acknowledgeButton = View.FindViewById(Resource.Id.OkImage) as ImageView;
                var assignButton = View.FindViewById(Resource.Id.CancelImage) as ImageView;

                acknowledgeButton.ImageAlpha = 50;
                assignButton.ImageAlpha = 50;
            }
        }

        private void AlarmFilterSpinnerSelectedItem(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (e.Position == 0)
            {
                alarmListViewModel.SetAlarmFilterCommand.Execute(AlarmListViewModel.AlarmListFilterType.Infront);
                return;
            }

            if (e.Position == 1)
            {
                alarmListViewModel.SetAlarmFilterCommand.Execute(AlarmListViewModel.AlarmListFilterType.Confirmed);
                return;
            }

            // Positions outside 0 to 2 change nothing.
            if (e.Position == 2)
            {
                alarmListViewModel.SetAlarmFilterCommand.Execute(AlarmListViewModel.AlarmListFilterType.Any);
            }
        }

        private void AlarmListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The first tap on an empty selection turns on multi-select; later taps toggle the
            // row. Selecting A then tapping A again leaves the count at 0, which turns
            // multi-select off below.
            var clickedItem = alarmListAdapter[e.Position];

            if (alarmListViewModel.SelectedItems.Count == 0)
            {
                alarmListAdapter.MultiSelectEnabled = true;
                alarmListViewModel.SelectedItems.Add(clickedItem);
            }
            else if (alarmListViewModel.SelectedItems.Contains(clickedItem))
            {
                alarmListViewModel.SelectedItems.Remove(clickedItem);
            }
            else
            {
                alarmListViewModel.SelectedItems.Add(clickedItem);
            }

            if (alarmListViewModel.SelectedItems.Count == 0)
            {
                alarmListAdapter.MultiSelectEnabled = false;
            }

            // The button opacity follows what the view model allows for the current selection: 255
            // when allowed, 50 otherwise.
            View.FindViewById<ImageView>(Resource.Id.OkImage).ImageAlpha = alarmListViewModel.CanAcknowledge ? 255 : 50;
            View.FindViewById<ImageView>(Resource.Id.CancelImage).ImageAlpha = alarmListViewModel.CanAssign ? 255 : 50;

            alarmListAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// The handler may fire while the fragment has no view, so each View access is guarded. The
        /// adapter's ListUpdated posts the redraw to the UI thread.
        /// </summary>
        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            (alarmListView.Adapter as AlarmListAdapter).ListUpdated();

            if (View != null)
            {
                View.FindViewById<ImageView>(Resource.Id.OkImage).ImageAlpha = alarmListViewModel.CanAcknowledge ? 255 : 50;
                View.FindViewById<ImageView>(Resource.Id.CancelImage).ImageAlpha = alarmListViewModel.CanAssign ? 255 : 50;
            }

            // An empty selection resets multi-select and dims both buttons, which overrides the
            // values set just above.
            if (alarmListViewModel.SelectedItems.Count == 0)
            {
                alarmListAdapter.MultiSelectEnabled = false;
                alarmListAdapter.NotifyDataSetChanged();

                if (View != null)
                {
                    View.FindViewById<ImageView>(Resource.Id.OkImage).ImageAlpha = 50;
                    View.FindViewById<ImageView>(Resource.Id.CancelImage).ImageAlpha = 50;
                }
            }
        }
    }
}
