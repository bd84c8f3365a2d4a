/*
 * Fragment pager adapter whose page count is a settable property and whose pages are built on
 * demand by a callback taking the page position.
 */
using System;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;

namespace PrileFen.App.Android.Common.Recycling
{
    public class ViewPagerAdapter : FragmentStateAdapter
    {
        public ViewPagerAdapter(Fragment fragment) : base(fragment)
        {

        }

        public Func<int, Fragment>? InitializationProvider { get; set; }

        /// <summary>
        /// Read directly by ItemCount. After changing it, the adapter still has to be notified for
        /// the pager to update.
        /// </summary>
        public int Count { get; set; }

        public override int ItemCount
        {
            get
            {
                return Count;
            }
        }

        /// <summary>
        /// InitializationProvider is invoked without a null check, so it must be set before any
        /// page is created.
        /// </summary>
        public override Fragment CreateFragment(int p0)
        {
            return InitializationProvider(p0);
        }
    }
}
