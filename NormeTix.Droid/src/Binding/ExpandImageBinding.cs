/*
 * Swaps an ImageView's drawable by a bound boolean: true shows the check icon and false shows the
 * add icon. Null or a non-boolean value leaves the image untouched.
 */
using System;
using Android.App;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExpandImageBinding : MvxTargetBinding
    {
        public ExpandImageBinding(ImageView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ImageView);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ImageView View => Target as ImageView;

        public override void SetValue(object value)
        {
            if (value is bool expand)
            {
                // Each change loads the drawable again through the application context; nothing
                // else on the view is altered.
                if (expand)
                    View.SetImageDrawable(ContextCompat.GetDrawable(Application.Context, Resource.Drawable.baseline_check_white_24));
                else
                    View.SetImageDrawable(ContextCompat.GetDrawable(Application.Context, Resource.Drawable.baseline_add_white_24));
            }
        }
    }
}
