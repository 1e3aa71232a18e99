// Stands in for MvvmCross's Android platform: shows a view model's view as a fragment in the host
// activity (the one showing ActivityHostViewModelType, else the top one), in FragmentContentId.
using System;
using MvvmCross.Presenters.Attributes;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        public Type ActivityHostViewModelType { get; set; }
        public Type FragmentHostViewType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
        public bool IsCacheableFragment { get; set; }
        public int EnterAnimation { get; set; }
        public int ExitAnimation { get; set; }
        public int PopEnterAnimation { get; set; }
        public int PopExitAnimation { get; set; }
    }
}
