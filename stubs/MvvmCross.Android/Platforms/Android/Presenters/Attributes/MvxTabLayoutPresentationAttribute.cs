// Stands in for MvvmCross's Android platform: shows a view model's view as a titled page of the host
// activity's view pager.
using System;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxTabLayoutPresentationAttribute : MvxFragmentPresentationAttribute
    {
        public string Title { get; set; }
        public int ViewPagerResourceId { get; set; }
        public int TabLayoutResourceId { get; set; }
    }
}
