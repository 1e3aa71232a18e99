/*
 * Switches an ImageButton's drawable from a bound boolean: true shows the expand-less arrow and
 * false shows the camera icon. Other values leave the image unchanged.
 */
using System;
using Android.App;
using Android.Widget;
using AndroidX.Core.Content;
using NormeTix.ViewModels;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    internal class PhotoButtonBinding : MvxTargetBinding
    {
        public PhotoButtonBinding(ImageButton target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ImageButton);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ImageButton View => Target as ImageButton;

        public override void SetValue(object value)
        {
            if (value is bool expand)
            {
                // Each change reloads the drawable through the application context; nothing else
                // about the button changes.
                if (expand)
                    View.SetImageDrawable(ContextCompat.GetDrawable(Application.Context, Resource.Drawable.ic_expand_less_black_24dp));
                else
                    View.SetImageDrawable(ContextCompat.GetDrawable(Application.Context, Resource.Drawable.camera_icon_black2));
            }
        }
    }
}
