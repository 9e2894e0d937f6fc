/*
 * Adapts a concurrent collection of Location objects to a list and filters it by search text. The
 * first filtering run keeps the unfiltered collection in _originalData; every later search matches
 * against it, so removing text widens the results again. Results travel from PerformFiltering to
 * PublishResults as Java objects and then replace items with a new collection.
 */
using Android.App;
using Android.Widget;
using Android.Runtime;
using System;
using DataModel.Model;
using System.Collections.Generic;
using System.Linq;
using App.Common;
using Android.Views;

namespace App.Activities
{
    public class LocationListAdapter : BaseAdapter<Location>, IFilterable
    {
        Fragment wrapFragment;
        ConcurrentObservableCollection<Location> items;

        public LocationListAdapter(LocationFragment locationFragment, ConcurrentObservableCollection<Location> items)
        {
            wrapFragment = locationFragment;
            this.items = items;

            Filter = new LocationFilter(this);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public void ListUpdated()
        {
                // NotifyDataSetChanged is posted to the UI thread because collection change events
                // may come from other threads.
                wrapFragment.Activity.RunOnUiThread(() =>
                {
                    NotifyDataSetChanged();
                });
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override Location this[int position]
        {
            get { return items[position]; }
        }

        public Filter Filter { get; private set; }

        /// <summary>
        /// Set on the first filter run and kept after that, while items is replaced by each filter
        /// result.
        /// </summary>
        ConcurrentObservableCollection<Location> _originalData;

        #region LocationFilter

        class LocationFilter : Filter
        {

            private readonly LocationListAdapter _adapter;

            public LocationFilter(LocationListAdapter adapter)
            {
                _adapter = adapter;

            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var returnObj = new FilterResults();

                var values = new ConcurrentObservableCollection<Location>();

                if (_adapter._originalData == null)
                {
                    _adapter._originalData = _adapter.items;
                }

                //filter it
                if (_adapter._originalData != null && _adapter._originalData.Any())
                {
                    // Matching ignores case and checks Name and Number. An empty or null query
                    // matches every location, so "12" matches number 1204 and the name "Hall 12".
                    var search = constraint?.ToString().ToLower() ?? "";
                    values.AddRange(_adapter._originalData.Where(location => location.Name.ToLower().Contains(search) || location.Number.ToString().ToLower().Contains(search)));
                }

                // FilterResults.Values must be a Java object, so each location is converted before
                // crossing to PublishResults.
                returnObj.Values = Java.Lang.Object.FromArray(values.Select(r => r.ToJavaObject()).ToArray());
                returnObj.Count = values.Count;

                constraint?.Dispose();

                return returnObj;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                // The filtered copy replaces items and is then redrawn. An empty original list
                // gives an empty result.
                using (var values = results.Values)
                    _adapter.items = new ConcurrentObservableCollection<Location>(values.ToArray<Java.Lang.Object>().Select(r => r.ToNetObject<Location>()).ToList());
                _adapter.NotifyDataSetChanged();

                constraint?.Dispose();
                results.Dispose();
            }
        }
        #endregion

        override public View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];

            View view = convertView;
            if (view == null)
            {
                view = wrapFragment.Activity.LayoutInflater.Inflate(Resource.Layout.fragment_locationlist_item, null);
            }

            view.FindViewById<TextView>(Resource.Id.LocationButtonText).Text = item.Name;

            return view;
        }
    }
}
