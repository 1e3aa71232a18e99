using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using MvvmCross.ViewModels;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// Pager adapter of a tab activity: one page per fragment info, a fragment of FragmentType that
    /// shows ViewModel under the tab title Title.
    /// </summary>
    public class CustomFragmentPagerAdapter : PagerAdapter
    {
        private List<FragmentInfo> _fragments = new List<FragmentInfo>();

        public CustomFragmentPagerAdapter(Context context, FragmentManager fragmentManager)
        {
        }

        public override int Count => _fragments.Count;

        /// <summary>
        /// Replaces the pages with these, in this order.
        /// </summary>
        public void SetFragments(List<FragmentInfo> fragments)
        {
            _fragments = fragments;
        }

        public class FragmentInfo
        {
            public Type FragmentType { get; set; }
            public string Title { get; set; }
            public IMvxViewModel ViewModel { get; set; }
        }
    }
}
