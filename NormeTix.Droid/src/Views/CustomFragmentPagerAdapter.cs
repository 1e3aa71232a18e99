using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using MvvmCross.Platforms.Android.Views.Fragments;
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
        private readonly FragmentManager _fragmentManager;
        private readonly List<Fragment> _pages = new List<Fragment>();

        public CustomFragmentPagerAdapter(Context context, FragmentManager fragmentManager)
        {
            _fragmentManager = fragmentManager;
        }

        public override int Count => _fragments.Count;

        /// <summary>
        /// Replaces the pages with these, in this order; each page's fragment is made and added at once
        /// (the tab activities keep all their pages alive).
        /// </summary>
        public void SetFragments(List<FragmentInfo> fragments)
        {
            _fragments = fragments;
            var transaction = _fragmentManager.BeginTransaction();
            _pages.ForEach(page => transaction.Remove(page));
            _pages.Clear();
            foreach (var info in fragments.Where(info => info.FragmentType != null))
            {
                var page = (MvxFragment)Activator.CreateInstance(info.FragmentType);
                page.ViewModel = info.ViewModel;
                _pages.Add(page);
                transaction.Add(Resource.Id.view_pager, page, info.Title);
            }
            transaction.Commit();
            NotifyDataSetChanged();
        }

        public class FragmentInfo
        {
            public Type FragmentType { get; set; }
            public string Title { get; set; }
            public IMvxViewModel ViewModel { get; set; }
        }
    }
}
