// Stand-in for Mono.Android's adapters and adapter views: IAdapter, BaseAdapter(<T>), ArrayAdapter(<T>), AdapterView, ListView,
// Spinner, Filter. The views keep no rows: whoever shows them (the device shell) asks the adapter each time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }

        bool HasStableIds { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        /// <summary>Stand-in: raised by NotifyDataSetChanged and NotifyDataSetInvalidated.</summary>
        public event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public virtual bool HasStableIds => false;

        public bool IsEmpty => Count == 0;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);

        public virtual void NotifyDataSetInvalidated() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly int _Resource;
        private int _DropDownResource;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            Context = context;
            _Resource = _DropDownResource = resource;
            // Copies the items, so later changes to the passed list are not seen, and Add works
            // even for an array. Android's ArrayAdapter uses the list itself, and one made from an
            // array cannot grow.
            Items = objects.Cast<object>().ToList();
        }

        public Context Context { get; }

        public override int Count => Items.Count;

        protected List<object> Items { get; }

        public override Java.Lang.Object GetItem(int position) => Items[position] as Java.Lang.Object ?? (Items[position] is string text ? new Java.Lang.String(text) : null);

        public override long GetItemId(int position) => position;

        public void SetDropDownViewResource(int resource) => _DropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => CreateView(position, convertView, parent, _Resource);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => CreateView(position, convertView, parent, _DropDownResource);

        public void Clear()
        {
            Items.Clear();
            NotifyDataSetChanged();
        }

        private View CreateView(int position, View convertView, ViewGroup parent, int resource)
        {
            var view = convertView ?? LayoutInflater.From(Context).Inflate(resource, parent, false);
            // A layout that is neither a TextView nor holds Text1 ends in a null reference.
            // Android throws IllegalStateException.
            var text = view as TextView ?? view.FindViewById<TextView>(Resource.Id.Text1);
            text.Text = Items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.ToList())
        {
        }

        public new T GetItem(int position) => (T)Items[position];

        public void Add(T item)
        {
            Items.Add(item);
            NotifyDataSetChanged();
        }

    }

    /// <summary>
    /// Inherits ViewGroup.AddView, so children can be added, including from XML. Android's
    /// AdapterView throws UnsupportedOperationException.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        /// <summary>Stand-in: the adapter, whatever its interface.</summary>
        public abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return ItemClick != null;
        }

        protected void OnItemSelected(View view, int position)
        {
            if (position == InvalidPosition)
            {
                NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
            }
            else
            {
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, RawAdapter.GetItemId(position)));
            }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public abstract T Adapter { get; set; }

        public override IAdapter RawAdapter => Adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool FastScrollEnabled { get; set; }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override IListAdapter Adapter { get; set; }
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        private ISpinnerAdapter _Adapter;
        private int _Notified = InvalidPosition;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Setting it selects the first entry; ItemSelected fires once the spinner is laid out (as on Android).</summary>
        public override ISpinnerAdapter Adapter
        {
            get => _Adapter;
            set
            {
                _Adapter = value;
                SelectedItemPosition = value?.Count > 0 ? 0 : InvalidPosition;
                _Notified = InvalidPosition;
                Looper.MainLooper.Post(CheckSelectionChanged);
            }
        }

        public int SelectedItemPosition { get; private set; } = InvalidPosition;

        public Java.Lang.Object SelectedItem => SelectedItemPosition < 0 ? null : _Adapter.GetItem(SelectedItemPosition);

        public long SelectedItemId => SelectedItemPosition < 0 ? long.MinValue : _Adapter.GetItemId(SelectedItemPosition);

        public void SetSelection(int position, bool animate) => SetSelection(position);

        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            Looper.MainLooper.Post(CheckSelectionChanged);
        }

        /// <summary>Stand-in for the layout pass: fires ItemSelected if the selection changed since it last fired.</summary>
        public void CheckSelectionChanged()
        {
            if (SelectedItemPosition != _Notified && _Adapter != null)
            {
                _Notified = SelectedItemPosition;
                // The view passed is newly made by the adapter on each call. Android passes the
                // selected view it shows.
                OnItemSelected(SelectedItemPosition < 0 ? null : _Adapter.GetView(SelectedItemPosition, null, this), SelectedItemPosition);
            }
        }
    }

    public abstract class Filter : Java.Lang.Object
    {
        private Task _Last = Task.CompletedTask;

        public class FilterResults : Java.Lang.Object
        {
            public Java.Lang.Object Values { get; set; }

            public int Count { get; set; }
        }

        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        /// <summary>As on Android: PerformFiltering on a worker thread (one request after the other; a throw gives empty results),
        /// then PublishResults on the UI thread.</summary>
        public void InvokeFilter(Java.Lang.ICharSequence constraint)
        {
            lock (this)
            {
                // Every request runs in turn. Android drops a queued request when a newer one
                // arrives, so only the latest pending one is filtered.
                _Last = _Last.ContinueWith(_ =>
                {
                    FilterResults results;
                    try
                    {
                        results = PerformFiltering(constraint);
                    }
                    catch (Exception)
                    {
                        results = new FilterResults();
                    }
                    Looper.MainLooper.Post(() => PublishResults(constraint, results));
                }, TaskScheduler.Default);
            }
        }

        public void InvokeFilter(string constraint) => InvokeFilter(constraint == null ? null : new Java.Lang.String(constraint));
    }
}
