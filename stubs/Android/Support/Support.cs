// Stand-in for the Android support libraries as the app calls them: Android.Support.V7.App (AppCompatActivity, ActionBar),
// Android.Support.V4.View (ViewPager, PagerAdapter), Android.Support.V13.App (FragmentPagerAdapter over Android.App fragments),
// Android.Support.Design.Widget (TabLayout).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.App.Activity _Activity;

        internal ActionBar(Android.App.Activity activity)
        {
            _Activity = activity;
        }

        public string Title
        {
            get => _Activity.Title;
            set => _Activity.Title = value;
        }

        public bool HomeButtonEnabled { get; private set; }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

    }

    public class AppCompatActivity : Android.App.Activity
    {
        private ActionBar _ActionBar;

        /// <summary>
        /// Never null here because one ActionBar is made on first use, where Android gives null
        /// when the activity's theme has no action bar.
        /// </summary>
        public ActionBar SupportActionBar => _ActionBar ?? (_ActionBar = new ActionBar(this));

        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        /// <summary>Stand-in: raised by NotifyDataSetChanged.</summary>
        public event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(Android.Views.ViewGroup container, int position) =>
            throw new NotSupportedException("Required method instantiateItem was not overridden");

        public virtual void DestroyItem(Android.Views.ViewGroup container, int position, Java.Lang.Object @object) =>
            throw new NotSupportedException("Required method destroyItem was not overridden");

        public virtual void StartUpdate(Android.Views.ViewGroup container)
        {
        }

        public virtual void FinishUpdate(Android.Views.ViewGroup container)
        {
        }

        public virtual void SetPrimaryItem(Android.Views.ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public class ViewPager : Android.Views.ViewGroup
    {
        private readonly Dictionary<int, Java.Lang.Object> _Items = new Dictionary<int, Java.Lang.Object>();
        private PagerAdapter _Adapter;
        private int _CurrentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        /// <summary>Setting it lays out the pages on the UI thread's queue (as Android's next layout pass does).</summary>
        public PagerAdapter Adapter
        {
            get => _Adapter;
            set
            {
                if (_Adapter != null)
                {
                    _Adapter.DataSetChanged -= OnDataSetChanged;
                    foreach (var item in _Items.ToList())
                    {
                        _Adapter.DestroyItem(this, item.Key, item.Value);
                    }
                    _Items.Clear();
                }
                _Adapter = value;
                _CurrentItem = 0;
                if (value != null)
                {
                    value.DataSetChanged += OnDataSetChanged;
                    Looper.MainLooper.Post(Populate);
                }
            }
        }

        /// <summary>
        /// Any value is kept, where Android raises a limit below 1 to 1. With 0, Populate keeps
        /// only the current page. With -1, every page is dropped, and its loop runs from current+1
        /// to current-1, so no page is made.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public int CurrentItem
        {
            get => _CurrentItem;
            set => SetCurrentItem(value, true);
        }

        /// <summary>Stand-in: the view of the page shown (laid out first if need be).</summary>
        public Android.Views.View CurrentPageView
        {
            get
            {
                Populate();
                if (!_Items.TryGetValue(_CurrentItem, out var item))
                {
                    return null;
                }
                for (var i = 0; i < ChildCount; i++)
                {
                    if (_Adapter.IsViewFromObject(GetChildAt(i), item))
                    {
                        return GetChildAt(i);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// smoothScroll is ignored and the page changes at once, where Android animates the scroll
        /// when it is true.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            var count = _Adapter?.Count ?? 0;
            item = Math.Max(0, Math.Min(item, count - 1));
            var changed = item != _CurrentItem;
            _CurrentItem = item;
            if (_Adapter != null)
            {
                Populate();
                if (changed)
                {
                    PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
                }
            }
        }

        /// <summary>Stand-in for the layout pass: instantiates the pages around the current one and drops the rest.</summary>
        public void Populate()
        {
            if (_Adapter == null)
            {
                return;
            }
            var count = _Adapter.Count;
            _CurrentItem = Math.Max(0, Math.Min(_CurrentItem, count - 1));
            _Adapter.StartUpdate(this);
            foreach (var item in _Items.Where(i => i.Key >= count || Math.Abs(i.Key - _CurrentItem) > OffscreenPageLimit).ToList())
            {
                _Items.Remove(item.Key);
                _Adapter.DestroyItem(this, item.Key, item.Value);
            }
            for (var position = Math.Max(0, _CurrentItem - OffscreenPageLimit); position <= Math.Min(count - 1, _CurrentItem + OffscreenPageLimit); position++)
            {
                if (!_Items.ContainsKey(position))
                {
                    _Items[position] = _Adapter.InstantiateItem(this, position);
                }
            }
            if (_Items.TryGetValue(_CurrentItem, out var current))
            {
                _Adapter.SetPrimaryItem(this, _CurrentItem, current);
            }
            _Adapter.FinishUpdate(this);
        }

        /// <summary>
        /// Acts only on PositionNone: a page for which the adapter gives a new position stays under
        /// its old index, where Android moves it there.
        /// </summary>
        private void OnDataSetChanged(object sender, EventArgs e)
        {
            foreach (var item in _Items.ToList().Where(i => _Adapter.GetItemPosition(i.Value) == PagerAdapter.PositionNone))
            {
                _Items.Remove(item.Key);
                _Adapter.DestroyItem(this, item.Key, item.Value);
            }
            Populate();
        }
    }
}

namespace Android.Support.V13.App
{
    /// <summary>Pages that are Android.App fragments, kept (detached, not destroyed) when off screen.</summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly Android.App.FragmentManager _Manager;
        private Android.App.FragmentTransaction _Transaction;

        protected FragmentPagerAdapter(Android.App.FragmentManager fm)
        {
            _Manager = fm;
        }

        public abstract Android.App.Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        /// <summary>
        /// Unlike Android's FragmentPagerAdapter, no menu visibility or user-visible hint is set on
        /// the fragments, and SetPrimaryItem is not overridden, so no fragment is told it is the
        /// primary page.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(Android.Views.ViewGroup container, int position)
        {
            _Transaction = _Transaction ?? _Manager.BeginTransaction();
            var name = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = _Manager.FindFragmentByTag(name);
            if (fragment != null)
            {
                _Transaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                _Transaction.Add(container, fragment, name);
            }
            return fragment;
        }

        public override void DestroyItem(Android.Views.ViewGroup container, int position, Java.Lang.Object @object)
        {
            _Transaction = _Transaction ?? _Manager.BeginTransaction();
            _Transaction.Detach((Android.App.Fragment)@object);
        }

        public override void FinishUpdate(Android.Views.ViewGroup container)
        {
            _Transaction?.CommitNowAllowingStateLoss();
            _Transaction = null;
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Android.App.Fragment)@object).View == view;
    }
}

namespace Android.Support.Design.Widget
{
    public class TabLayout : FrameLayout
    {
        private Android.Support.V4.View.ViewPager _Pager;

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _Parent;

            internal Tab(TabLayout parent, int position)
            {
                _Parent = parent;
                Position = position;
            }

            public int Position { get; }

            public string Text => _Parent._Pager?.Adapter?.GetPageTitleFormatted(Position)?.ToString();

            public bool IsSelected => _Parent._Pager?.CurrentItem == Position;

            public void Select() => _Parent._Pager?.SetCurrentItem(Position, true);
        }

        /// <summary>One tab a page of the pager, titled by its adapter; picking a tab shows its page.</summary>
        public int TabCount => _Pager?.Adapter?.Count ?? 0;

        /// <summary>
        /// Builds a new Tab on each call, so two calls for one index give different objects, where
        /// Android hands back the tab it keeps.
        /// </summary>
        public Tab GetTabAt(int index) => index >= 0 && index < TabCount ? new Tab(this, index) : null;

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager) => _Pager = viewPager;
    }
}
