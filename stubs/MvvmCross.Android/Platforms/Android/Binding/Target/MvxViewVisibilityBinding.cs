// Stands in for MvvmCross's Android platform: the "Visibility" binding of a view, which takes a
// bool (true shows the view, false hides it) or an MvxVisibility.
using System;
using global::Android.Views;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.UI;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxViewVisibilityBinding : MvxConvertingTargetBinding
    {
        public MvxViewVisibilityBinding(View target) : base(target)
        {
        }

        public override Type TargetType => typeof(MvxVisibility);

        protected override void SetValueImpl(object target, object value)
        {
            var visible = value is bool shown ? shown : value is MvxVisibility visibility && visibility == MvxVisibility.Visible;
            ((View)target).Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
