/*
 * Turns the page codes passed to the constructor into ViewPager pages: the code at each position
 * picks the fragment class that GetItem creates and the tab title. The fragments the pager has
 * live are kept by position from InstantiateItem until DestroyItem, so callers can reach a page's
 * fragment through GetRegisteredFragment.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Support.V13.App;
using Android.Views;
using App.Activities;

namespace App
{
    /// <summary>
    /// The pages of a swipe view: 1 alarms, 2 locations, 3 process image, 4 location details.
    /// </summary>
    public class SwipeFragmentAdapter : FragmentPagerAdapter
    {
        private readonly Context _Context;
        /// <summary>
        /// Page code per position; its length is the page count, e.g. (1, 2) gives an alarms page
        /// and a locations page.
        /// </summary>
        private readonly int[] _Pages;
        private readonly Dictionary<int, BaseFragment> _RegisteredFragments = new Dictionary<int, BaseFragment>();

        public SwipeFragmentAdapter(Context context, FragmentManager fragmentManager, params int[] pages) : base(fragmentManager)
        {
            _Context = context;
            _Pages = pages;
        }

        public override int Count => _Pages.Length;

        public override Fragment GetItem(int position)
        {
            switch (_Pages[position])
            {
                case 1:
                    return new AlarmFragment();
                case 2:
                    return new LocationFragment();
                case 3:
                    return new LocationImageFragment();
                // Any code other than 1, 2 or 3 lands here, so 4 and unknown codes alike give a
                // details page.
                default:
                    return new LocationInfoFragment();
            }
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // The base class may return a fragment the FragmentManager already holds instead of
            // calling GetItem, so registering here covers restored pages as well as new ones.
            var fragment = (BaseFragment)base.InstantiateItem(container, position);
            _RegisteredFragments[position] = fragment;
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _RegisteredFragments.Remove(position);
            base.DestroyItem(container, position, @object);
        }

        public BaseFragment GetRegisteredFragment(int position)
        {
            // Throws KeyNotFoundException for a position whose fragment is not live at the moment.
            return _RegisteredFragments[position];
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            var titles = new[] { Resource.String.tabAlarms, Resource.String.tabLocations, Resource.String.tabImage, Resource.String.tabDetails };
            // The code minus one indexes the titles, e.g. code 3 reads tabImage; a code outside 1
            // to 4 throws here.
            return new Java.Lang.String(_Context.GetString(titles[_Pages[position] - 1]));
        }
    }
}
