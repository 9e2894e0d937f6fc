/*
 * Binds AlarmViewModel items to list rows and keeps the list redrawn as data changes. Added alarms
 * get a PropertyChanged handler and removed ones lose it. Every property change, and every change
 * to the shared selection collection, calls ListUpdated, which posts NotifyDataSetChanged to the
 * UI thread. Cleanup must be called to detach these handlers, as AlarmFragment does in OnDestroy.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using App.Common;
using App.Converters;
using App.ViewModel;
using DataModel.Model;
using DataModel.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Android.Graphics;

namespace App.Activities
{
    public class AlarmListAdapter : BaseAdapter<AlarmViewModel>
    {
        Fragment wrapFragment;
        ConcurrentObservableCollection<AlarmViewModel> items;
        ObservableCollection<BaseViewModel> selectedItems;
        /// <summary>
        /// Setting this redraws the list at once, so callers need no separate notify.
        /// </summary>
        public bool MultiSelectEnabled {
            get { return multiSelectEnabled; }
            set { multiSelectEnabled = value; NotifyDataSetChanged(); }
        }
        bool multiSelectEnabled = false;

        AlarmBrushConverter alarmBrushConverter = new AlarmBrushConverter();
        AndroidAlarmStatusConverter alarmStatusConverter = new AndroidAlarmStatusConverter();
        AlarmTimeConverter alarmTimeConverter = new AlarmTimeConverter();

        public AlarmListAdapter(AlarmFragment alarmFragment, ConcurrentObservableCollection<AlarmViewModel> items, ObservableCollection<BaseViewModel> selectedItems)
        {
            this.items = items;
            this.selectedItems = selectedItems;
            wrapFragment = alarmFragment;

            this.selectedItems.CollectionChanged += SelectedItems_CollectionChanged;
            this.items.CollectionChanged += ItemsCollectionChanged;

            foreach (var item in items)
            {
                item.PropertyChanged += AlarmViewModelPropertyChanged;
            }
        }

        private void ItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove actions change the per-item subscriptions.
            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach(AlarmViewModel newItem in e.NewItems)
                {
                    newItem.PropertyChanged += AlarmViewModelPropertyChanged;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (AlarmViewModel oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= AlarmViewModelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Detaches from both collections and from every alarm still in items.
        /// </summary>
        public virtual void Cleanup()
        {
            items.CollectionChanged -= ItemsCollectionChanged;
            selectedItems.CollectionChanged -= SelectedItems_CollectionChanged;

            foreach(var item in items)
            {
                item.PropertyChanged -= AlarmViewModelPropertyChanged;
            }
        }

        private void SelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ListUpdated();
        }

        public override long GetItemId(int position)
        {
            // Ids are the positions, so they change when items are added or removed.
            return position;
        }

        public void ListUpdated()
        {
            // If the fragment no longer has an Activity, the resulting exception is swallowed and
            // no redraw happens.
            try
            {
                wrapFragment.Activity.RunOnUiThread(() =>
                {
                    NotifyDataSetChanged();
                });
            }
            catch
            {
                //Neglect this.
            }
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override AlarmViewModel this[int position]
        {
            get { return items[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            var item = items[position];

            View view = convertView;
            // Recycled rows are reused, so every field below is written each time to clear values
            // left by an earlier alarm.
            if (view == null)
            {
                view = wrapFragment.Activity.LayoutInflater.Inflate(Resource.Layout.fragment_alarmlist_item, null);
            }

            view.FindViewById<TextView>(Resource.Id.alarmColor).Background.ClearColorFilter();
            view.FindViewById<TextView>(Resource.Id.alarmColor).SetBackgroundColor((Color)alarmBrushConverter.Convert(item.Alarm, typeof(Alarm), null, ""));

            // The bar color comes from the state: an In alarm is red for fire and blue otherwise,
            // Confirmed is green, Cleared is purple, and any other state is gray.
            if (item.State.Type == AlarmState.AlarmStateType.In)
            {
                if(item.Alarm.Type == Alarm.AlarmType.Fire)
                {
                    view.FindViewById<TextView>(Resource.Id.alarmColor).SetBackgroundColor(Color.Red);
                }
                else
                {
                    view.FindViewById<TextView>(Resource.Id.alarmColor).SetBackgroundColor(Color.Blue);
                }
            }
            else if (item.State.Type == AlarmState.AlarmStateType.Confirmed)
            {
                view.FindViewById<TextView>(Resource.Id.alarmColor).SetBackgroundColor(Color.Green);
            }
            else if (item.State.Type == AlarmState.AlarmStateType.Cleared)
            {
                view.FindViewById<TextView>(Resource.Id.alarmColor).SetBackgroundColor(Color.Purple);
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.alarmColor).SetBackgroundColor(Color.Gray);
            }

            view.FindViewById<TextView>(Resource.Id.alarmtype).Text = alarmStatusConverter.Convert(item.Alarm, typeof(Alarm), null, "") as string;

            // The alarm text is translated the same way as causes in AlarmFragment: spaces become
            // underscores for the resource lookup, with the raw text as fallback when none is
            // found.
            int id = wrapFragment.Activity.Resources.GetIdentifier(item.AlarmText.Replace(" ", "_"), "string", wrapFragment.Activity.PackageName);
            string alarmTextTranslated = id > 0 ? wrapFragment.Activity.Resources.GetString(id) : item.AlarmText;
            view.FindViewById<TextView>(Resource.Id.alarmName).Text = alarmTextTranslated;
            view.FindViewById<TextView>(Resource.Id.descentName).Text = item.DescentName;
            view.FindViewById<TextView>(Resource.Id.alarmtime).Text = alarmTimeConverter.Convert(item.Alarm, typeof(Alarm), null, "") as string;

            var selectedCheckBox = view.FindViewById<CheckBox>(Resource.Id.CheckBoxColor);
            // The checkbox state always mirrors the selection, but it is enabled and 80 pixels
            // wide only in multi-select mode; otherwise its width is 0, which hides it.
            if(multiSelectEnabled)
            {
                selectedCheckBox.Enabled = true;
                selectedCheckBox.Checked = selectedItems.Contains(item);
                selectedCheckBox.LayoutParameters.Width = 80;
            }
            else
            {
                selectedCheckBox.Enabled = false;
                selectedCheckBox.Checked = selectedItems.Contains(item);
                selectedCheckBox.LayoutParameters.Width = 0;
            }            

            return view;
        }

        private void AlarmViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ListUpdated();
        }
    }
}
